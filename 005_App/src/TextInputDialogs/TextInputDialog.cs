/*
 * Shows a borderless white window holding one full-size text box, filled with the given text and
 * styled from a TextFont, and returns what the user typed. InitializeComponent creates the box and
 * stores it in tbEditor. OnInitialized runs after that and applies the font, colour and text, then
 * attaches the key and mouse-leave handlers. Pressing Enter, or moving the pointer outside the
 * box's screen area, sets DialogResult to true. ShowDialog returns that result, and callers then
 * read InputString.
 */
using CPF;
using CPF.Controls;
using CPF.Input;
using System;
using SOLTADEX.Paint;
using ESBasic;
using Ui.Panels;

namespace TextInputDialogs
{
    class TextInputDialog : Window, ITextEditForm
    {
        public event CbGeneric<string> InputStringGot;
        CPF.Controls.TextBox tbEditor;
        /// <summary>
        /// While this is true, the mouse-leave handler returns without closing the window.
        /// </summary>
        bool isMouseEnterEditor = false;
        string inputString;
        TextFont textFont;

        public TextInputDialog(string text, TextFont textFont)
        {
            // The text is kept here until OnInitialized appends it, because the editor does not
            // exist yet when the constructor runs.
            this.inputString = text;
            this.textFont = textFont;
        }

        /// <summary>
        /// Adds the text box named TbFkEdit, then looks it up by that name to fill tbEditor, but
        /// only outside design mode.
        /// </summary>
        protected override void InitializeComponent()
        {
            base.IsAntiAlias = true;
            this.Title = "文本编辑";

            this.SetBackgound();
            this.SetBorder();
            this.CommandContext = this;

            {
                CPF.Controls.TextBox textBox = new CPF.Controls.TextBox();
                textBox.Size = SizeField.Fill;
                textBox.IsEnabled = true;
                textBox.PresenterFor = this;
                textBox.Name = "TbFkEdit";
                textBox.BorderFill = (ViewFill)CPF.Drawing.Color.Red;
                textBox.BorderThickness = "0";
                textBox.BorderType = BorderType.NoBorder;
                this.Children.Add(textBox);
            }

            if (!this.DesignMode)
            {
                this.tbEditor = this.FindPresenterByName<CPF.Controls.TextBox>("TbFkEdit");
                this.tbEditor.LostFocus += TbFkEdit_LostFocus;
                this.tbEditor.GotFocus += TbFkEdit_GotFocus;
            }
        }

        private void TbFkEdit_GotFocus(object sender, GotFocusEventArgs e)
        {
        }

        private void TbFkEdit_LostFocus(object sender, RoutedEventArgs e)
        {
        }

        void SetBorder()
        {
            this.BorderFill = (ViewFill)CPF.Drawing.Color.Red;
            float thickness = 1;
            this.BorderThickness = new CPF.Thickness(ref thickness);
            this.BorderType = BorderType.NoBorder;
        }

        void SetBackgound()
        {
            this.Background = (ViewFill)CPF.Drawing.Color.White;
        }

        public string InputString
        {
            get
            {
                // tbEditor stays null until InitializeComponent has found the box, so this returns
                // an empty string before then.
                if (this.tbEditor != null)
                {
                    return this.tbEditor.Text;
                }
                return "";
            }
        }

        public System.Drawing.Point Location
        {
            get
            {
                // Gets the screen position of the window's top-left corner and converts it to a
                // System.Drawing point.
                var p = this.PointToScreen(new CPF.Drawing.Point());
                return SOLTADEX.Cpf.CpfRenderHelper.Convert4CPF_Point(p);
            }
            set
            {
                // The given point is divided by the global scale to turn it into a margin;
                // with scale 2, X=100 gives a left margin of 50.
                this.MarginTop = value.Y / PaintPanel.GetGlobalScale();
                this.MarginLeft = value.X / PaintPanel.GetGlobalScale();
            }
        }
        protected override void OnInitialized()
        {
            base.OnInitialized();

            this.tbEditor.KeyDown += TbFkEdit_KeyDown;

            // The flag is true only while the foreground is set, so a mouse-leave raised in that
            // window is ignored and does not close the dialog.
            this.isMouseEnterEditor = true;
            this.tbEditor.MouseLeave += TbFkEdit_MouseLeave;
            this.tbEditor.Foreground = ViewFill.Parse(ColorToStr(textFont.Color));
            this.isMouseEnterEditor = false;
            this.tbEditor.FontFamily = textFont.FontName;
            this.tbEditor.FontSize = textFont.FontSize;

            // The text is appended after the font is applied, then the editor takes focus so
            // typing starts at once.
            this.tbEditor.AppentText(this.inputString);
            this.tbEditor.Focus();
        }

        void TbFkEdit_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.isMouseEnterEditor)
            {
                return;
            }

            // Builds the editor's rectangle in screen coordinates from its top-left point and
            // actual size, and closes only if the pointer is outside it. For example, with the box
            // at (10,20) and size 100x30, a pointer at (115,25) is outside, so the dialog closes.
            var rctangleF = this.tbEditor.PointToScreen(new CPF.Drawing.Point());
            var sise = this.tbEditor.ActualSize;
            var rctangle = new CPF.Drawing.Rect(rctangleF.X, rctangleF.Y, sise.Width, sise.Height);
            var p = CPF.Input.MouseDevice.Location;
            if (!rctangle.Contains(new CPF.Drawing.Point(p.X, p.Y)))
            {
                this.DialogResult = true;
            }
        }

        private void TbFkEdit_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter closes the dialog with true; all other keys reach the text box as usual.
            if (e.Key == CPF.Input.Keys.Enter)
            {
                this.DialogResult = true;
                return;
            }
        }

        /// <summary>
        /// Produces #RRGGBBAA with alpha last. For example, R=255, G=0, B=0, A=128 gives
        /// "#FF000080".
        /// </summary>
        string ColorToStr(System.Drawing.Color color)
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}",
                color.R, color.G, color.B, color.A);
        }

        public System.Drawing.Size Size
        {
            get
            {
                // The casts truncate, so a width of 120.7 is reported as 120.
                return new System.Drawing.Size((int)this.Width.Value,
                    (int)this.Height.Value);
            }
            set
            {
                this.Width = value.Width;
                this.Height = value.Height;
            }
        }

        public bool ShowDialog()
        {
            // A null or false dialog result both give false.
            var ret = (bool?)this.ShowDialogSync(null);
            return ret == true;
        }

        private void tbEditor_Mouseclick(object sender, MouseButtonEventArgs e)
        {
            if (this.isMouseEnterEditor)
            {
                if (this.tbEditor.Text.Trim() != "")
                {
                    this.DialogResult = true;
                }
                else
                {
                    this.DialogResult = false;
                }
            }
            else
            {
                this.DialogResult = true;
            }
        }

        private void TbFkEdit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
