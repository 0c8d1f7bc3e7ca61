/*
 * Builds a menu item with an icon cell, a check mark, a bordered content panel and a submenu
 * arrow, and gives it a hover highlight. InitializeComponent builds the tree and hooks both hover
 * handlers to two of its presenters. MouseMove paints the item and those presenters light blue,
 * and MouseLeave paints them white.
 */
#pragma warning disable 1591

namespace Menus
{
    using System.Runtime.CompilerServices;
    using CPF;
    using CPF.Controls;
    using CPF.Drawing;
    using CPF.Input;
    using CPF.Shapes;
    using Resources;

    /// <summary>
    /// 这是一个菜单样式的 <see cref="MenuItem"/>.
    /// </summary>
    internal class BorderedMenuItem : global::CPF.Controls.MenuItem
    {
        /// <summary>
        /// Holds the 30x30 presenter named "PART_Icon", looked up after the tree is built.
        /// </summary>
        private ContentControl Content_Presenter;
        /// <summary>
        /// Holds the presenter named "PART_SelectedIcon" inside the bordered panel.
        /// </summary>
        private ContentControl HighlightBg;

        /// <summary>
        /// Read only while InitializeComponent builds the bordered panel, so setting it afterwards
        /// leaves that panel unchanged.
        /// </summary>
        private global::CPF.Thickness _borderThickness;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void SetBorderThickness(global::CPF.Thickness thickness) => _borderThickness = thickness;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void InitializeComponent()
        {
            var ic = ItemsPanel.CreateElement();
            this.Height = 30;
            Background = Color.Transparent;
            ic.Name = Localization.ResourceCipher.ReadEmbeddedString(2228);
            ic.PresenterFor = this;
            ic.Width = 130;
            ic.Background = Localization.ResourceCipher.ReadEmbeddedString(2252);

            this.PopupPanel.Children.Add(new Border()
            {
                Child = ic,
                ShadowBlur = 4,
                Background = Color.White,
                BorderFill = Color.Silver
            });

            ContentControl HighlightMask = new ContentControl()
            {
                Background = Color.Transparent,
                Name = "PART_Icon",
                PresenterFor = this,
                MarginLeft = 0,
                Width = 30,
                Height = 30,
                Content = new ContentControl()
                {
                    Background = Color.Transparent,
                    Width = 20,
                    Height = 20,
                    Bindings =
                    {
                        { Localization.ResourceCipher.ReadEmbeddedString(2338), Localization.ResourceCipher.ReadEmbeddedString(2356), this, BindingMode.OneWay },
                        { Localization.ResourceCipher.ReadEmbeddedString(2368), Localization.ResourceCipher.ReadEmbeddedString(2392), this, BindingMode.OneWay, e => !(bool)e ? Visibility.Visible : Visibility.Collapsed }
                    }
                }
            };

            this.Children.Add(HighlightMask);

            this.Children.Add(new Panel()
            {
                MarginLeft = 5,
                Width = 18,
                Height = 18,
                Children =
                        {
                            new Polyline()
                            {
                                Points =
                                {
                                    new Point(0, 3),
                                    new Point(4, 8),
                                    new Point(12, 1)
                                },
                                StrokeStyle = new Stroke(2),
                                IsAntiAlias = true
                            }
                        },
                Bindings =
                {
                    { Localization.ResourceCipher.ReadEmbeddedString(2368), Localization.ResourceCipher.ReadEmbeddedString(2418), this, BindingMode.OneWay, e => (bool)e ? Visibility.Visible : Visibility.Collapsed }
                }
            });

            this.Children.Add(new Panel()
            {
                BorderFill = Color.LightGray,
                BorderThickness = _borderThickness,
                BorderType = BorderType.BorderThickness,
                MarginLeft = 30,
                MarginRight = 5,
                MarginBottom = 3,
                MarginTop = 3,
                Name = "PART_Image",
                Children =
                        {
                            new ContentControl() {
                                Background = Color.Transparent,
                                Name = "PART_SelectedIcon",
                                PresenterFor = this,
                                MarginLeft = 10,
                                Bindings =
                                {
                                    { Localization.ResourceCipher.ReadEmbeddedString(2338), Localization.ResourceCipher.ReadEmbeddedString(2494), this, BindingMode.OneWay },
                                    { Localization.ResourceCipher.ReadEmbeddedString(2510), Localization.ResourceCipher.ReadEmbeddedString(2544), this, BindingMode.OneWay }
                                }
                            }
                        }
            });

            this.Children.Add(new Polygon()
            {
                Points =
                        {
                            new Point(0, 0),
                            new Point(0, 6),
                            new Point(3, 3)
                        },
                Fill = Color.Black,
                MarginRight = 5,
                Bindings =
                {
                    { Localization.ResourceCipher.ReadEmbeddedString(2368), Localization.ResourceCipher.ReadEmbeddedString(2588), this, BindingMode.OneWay, e => (bool)e ? Visibility.Visible : Visibility.Collapsed }
                }
            });

            this.MarginLeft = 0;
            this.MarginRight = 0;

            Content_Presenter = FindPresenterByName<global::CPF.Controls.ContentControl>("PART_Icon");
            HighlightBg = FindPresenterByName<global::CPF.Controls.ContentControl>("PART_SelectedIcon");
            Content_Presenter.MouseMove += Content_Presenter_MouseMove;
            Content_Presenter.MouseLeave += Content_Presenter_MouseLeave;
            HighlightBg.MouseMove += Content_Presenter_MouseMove;
            HighlightBg.MouseLeave += Content_Presenter_MouseLeave;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Content_Presenter_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving either presenter resets all three backgrounds, even while the pointer is
            // still over the other one.
            Background = global::CPF.Drawing.Color.White;
            HighlightBg.Background = global::CPF.Drawing.Color.White;
            Content_Presenter.Background = global::CPF.Drawing.Color.White;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Content_Presenter_MouseMove(object sender, MouseEventArgs e)
        {
            Background = global::CPF.Drawing.Color.FromArgb(0xFFDCE6F2);
            HighlightBg.Background = global::CPF.Drawing.Color.FromArgb(0xFFDCE6F2);
            Content_Presenter.Background = global::CPF.Drawing.Color.FromArgb(0xFFDCE6F2);

        }
    }
}
