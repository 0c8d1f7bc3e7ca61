/*
 * Shows a window of sixteen colour swatch buttons that all share one click handler, which stores
 * the clicked swatch's colour and tooltip text, sets the dialog result to true and closes the
 * window.
 */
using System.Runtime.CompilerServices;
using CPF;
using CPF.Controls;
using CPF.Input;
using CPF.Drawing;

namespace ColorPicker
{
    internal class ColorPickerWindow : Window
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            IsAntiAlias = true;
            Title = "Generic Color Selector";
            CommandContext = this;
            Width = 155;
            Height = 200;
            Children.Add(new WindowFrame(this, new Grid()
            {
                Size = SizeField.Fill,
                Children =
                {
                    new WrapPanel()
                    {
                        Height = 150f,
                        Width = 147f,
                        MarginBottom = 0f,
                        Children =
                        {
                            new Button()
                            {
                                Classes = "btnnoborderbg_r",
                                Width = 24f,
                                Height = 24f,
                                MarginLeft = 10f,
                                MarginTop = 10f,
                                ToolTip = "#CD0A0A",
                                Commands = 
                                {
                                    {
                                        "click",
                                        delegate(CpfObject e, object s)
                                        {
                                            OnColorButtonClick(e, (MouseButtonEventArgs)s);
                                        }
                                    }
                                }
                            },
                            new Button()
                            {
                                Classes = "btnnoborderbg_rout",
                                Width = 24f,
                                Height = 24f,
                                MarginLeft = 10f,
                                MarginTop = 10f,
                                ToolTip = "#FF0000",
                                Commands = 
                                {
                                    {
                                        "click",
                                        delegate(CpfObject e, object s)
                                        {
                                            OnColorButtonClick(e, (MouseButtonEventArgs)s);
                                        }
                                    }
                                }
                            },
                            new Button()
                            {
                                Classes = "btnnoborderbg_m",
                                Width = 24f,
                                Height = 24f,
                                MarginLeft = 10f,
                                MarginTop = 10f,
                                ToolTip = "#B22222",
                                Commands = 
                                {
                                    {
                                        "click",
                                        delegate(CpfObject e, object s)
                                        {
                                            OnColorButtonClick(e, (MouseButtonEventArgs)s);
                                        }
                                    }
                                }
                            },
                            new Button()
                            {
                                Classes = "btnnoborderbg_p",
                                Width = 24f,
                                Height = 24f,
                                MarginLeft = 10f,
                                MarginTop = 10f,
                                ToolTip = "#FF7F50",
                                Commands = 
                                {
                                    {
                                        "click",
                                        delegate(CpfObject e, object s)
                                        {
                                            OnColorButtonClick(e, (MouseButtonEventArgs)s);
                                        }
                                    }
                                }
                            },
                            new Button()
                            {
                                Classes = "btnnoborderbg_d",
                                Width = 24f,
                                Height = 24f,
                                MarginLeft = 10f,
                                MarginTop = 10f,
                                ToolTip = "#A60000",
                                Commands = 
                                {
                                    {
                                        "click",
                                        delegate(CpfObject e, object s)
                                        {
                                            OnColorButtonClick(e, (MouseButtonEventArgs)s);
                                        }
                                    }
                                }
                            },
                            new Button()
                            {
                                Classes = "btnnoborderbg_r",
                                Width = 24f,
                                Height = 24f,
                                MarginLeft = 10f,
                                MarginTop = 10f,
                                ToolTip = "#FF8C00",
                                Commands = 
                                {
                                    {
                                        "click",
                                        delegate(CpfObject e, object s)
                                        {
                                            OnColorButtonClick(e, (MouseButtonEventArgs)s);
                                        }
                                    }
                                }
                            },
                            new Button()
                            {
                                Classes = "btnnoborderbg_rout",
                                Width = 24f,
                                Height = 24f,
                                MarginLeft = 10f,
                                MarginTop = 10f,
                                ToolTip = "#FFFF33",
                                Commands = 
                                {
                                    {
                                        "click",
                                        delegate(CpfObject e, object s)
                                        {
                                            OnColorButtonClick(e, (MouseButtonEventArgs)s);
                                        }
                                    }
                                }
                            },
                            new Button()
                            {
                                Classes = "btnnoborderbg_m",
                                Width = 24f,
                                Height = 24f,
                                MarginLeft = 10f,
                                MarginTop = 10f,
                                ToolTip = "#FFD672",
                                Commands = 
                                {
                                    {
                                        "click",
                                        delegate(CpfObject e, object s)
                                        {
                                            OnColorButtonClick(e, (MouseButtonEventArgs)s);
                                        }
                                    }
                                }
                            },
                            new Button()
                            {
                                Classes = "btnnoborderbg_p",
                                Width = 24f,
                                Height = 24f,
                                MarginLeft = 10f,
                                MarginTop = 10f,
                                ToolTip = "#FFFF00",
                                Commands = 
                                {
                                    {
                                        "click",
                                        delegate(CpfObject e, object s)
                                        {
                                            OnColorButtonClick(e, (MouseButtonEventArgs)s);
                                        }
                                    }
                                }
                            },
                            new Button()
                            {
                                Classes = "btnnoborderbg_d",
                                Width = 24f,
                                Height = 24f,
                                MarginLeft = 10f,
                                MarginTop = 10f,
                                ToolTip = "#DAA520",
                                Commands = 
                                {
                                    {
                                        "click",
                                        delegate(CpfObject e, object s)
                                        {
                                            OnColorButtonClick(e, (MouseButtonEventArgs)s);
                                        }
                                    }
                                }
                            },
                            new Button()
                            {
                                Classes = "btnnoborderbg_r",
                                Width = 24f,
                                Height = 24f,
                                MarginLeft = 10f,
                                MarginTop = 10f,
                                ToolTip = "#008000",
                                Commands = 
                                {
                                    {
                                        "click",
                                        delegate(CpfObject e, object s)
                                        {
                                            OnColorButtonClick(e, (MouseButtonEventArgs)s);
                                        }
                                    }
                                }
                            },
                            new Button()
                            {
                                Classes = "btnnoborderbg_rout",
                                Width = 24f,
                                Height = 24f,
                                MarginLeft = 10f,
                                MarginTop = 10f,
                                ToolTip = "#00FF00",
                                Commands = 
                                {
                                    {
                                        "click",
                                        delegate(CpfObject e, object s)
                                        {
                                            OnColorButtonClick(e, (MouseButtonEventArgs)s);
                                        }
                                    }
                                }
                            },
                            new Button()
                            {
                                Classes = "btnnoborderbg_m",
                                Width = 24f,
                                Height = 24f,
                                MarginLeft = 10f,
                                MarginTop = 10f,
                                ToolTip = "#229954",
                                Commands = 
                                {
                                    {
                                        "click",
                                        delegate(CpfObject e, object s)
                                        {
                                            OnColorButtonClick(e, (MouseButtonEventArgs)s);
                                        }
                                    }
                                }
                            },
                            new Button()
                            {
                                Classes = "btnnoborderbg_p",
                                Width = 24f,
                                Height = 24f,
                                MarginLeft = 10f,
                                MarginTop = 10f,
                                ToolTip = "#00FF00",
                                Commands = 
                                {
                                    {
                                        "click",
                                        delegate(CpfObject e, object s)
                                        {
                                            OnColorButtonClick(e, (MouseButtonEventArgs)s);
                                        }
                                    }
                                }
                            },
                            new Button()
                            {
                                Classes = "btnnoborderbg_d",
                                Width = 24f,
                                Height = 24f,
                                MarginLeft = 10f,
                                MarginTop = 10f,
                                ToolTip = "#008B8B",
                                Commands = 
                                {
                                    {
                                        "click",
                                        delegate(CpfObject e, object s)
                                        {
                                            OnColorButtonClick(e, (MouseButtonEventArgs)s);
                                        }
                                    }
                                }
                            },
                            new Button()
                            {
                                Classes = "btnnoborderbg_r",
                                Width = 24f,
                                Height = 24f,
                                MarginLeft = 10f,
                                MarginTop = 10f,
                                ToolTip = "#0000FF",
                                Commands = 
                                {
                                    {
                                        "click",
                                        delegate(CpfObject e, object s)
                                        {
                                            OnColorButtonClick(e, (MouseButtonEventArgs)s);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }));
            if (!DesignMode)
            {
                LoadStyleFile("StyleCD", false);
            }
        }

        internal System.Drawing.Color SelectedColor;

        internal string SelectedColorName;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnColorButtonClick(object e, MouseButtonEventArgs s)
        {
            Button button = (Button)e;
            // The colour comes from the button's Background, set through its style class, not from
            // the tooltip text.
            string h = button.Background.ToString();
            // The #CD0A0A swatch yields a transparent colour instead of its background.
            bool flag = button.ToolTip.ToString() == "#CD0A0A";
            if (flag)
            {
                Color transparent = Color.Transparent;
                h = transparent.ToString();
            }
            SelectedColor = System.Drawing.ColorTranslator.FromHtml(h);
            SelectedColorName = button.ToolTip.ToString();
            DialogResult = true;
            Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ColorPickerWindow()
        {
        }
    }
}
