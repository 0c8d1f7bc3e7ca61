/*
 * A text box shape for a paint panel. It draws its border, fill and text, then the selection
 * outline on top. A click on a selected box that has not moved since the previous click opens an
 * edit dialog placed over the box, and committed text becomes the new content. The Content,
 * TextFont and TextColor setters raise change events carrying the view's ID only when the value
 * differs; SetContent and SetTextFont assign without an event.
 */
using ESBasic;
using SOLTADEX.Passive;
using System;
using System.ComponentModel;
using System.Drawing;

namespace SOLTADEX.Paint
{
    [Serializable]
    public class TextView : BaseRectangleView
    {
        /// <summary>
        /// Set true at the end of every click and cleared by Move, so the edit dialog needs two
        /// clicks with no move between them.
        /// </summary>
        private bool notMovedSinceClick = false;
        private TextFont textFont = new TextFont();

        public TextView()
        {
        }

        public TextView(Rectangle rect, string content) : base(rect, false)
        {
            // Assigns the field directly, so no contentChanged event fires during construction.
            this._content = content;
        }
        public override ViewType ViewType
        {
            get
            {
                return ViewType.Text;
            }
        }
        [Browsable(false)]
        public override string Content
        {
            get
            {
                return _content;
            }
            set
            {
                // Assigning the same string again raises no event.
                if (value != _content)
                {
                    _content = value;
                    if (contentChanged != null)
                    {
                        this.contentChanged(ID, value);
                    }
                }
            }
        }
        private string _content;
        /// <summary>
        /// Unlike the Content setter, this raises no contentChanged event.
        /// </summary>
        public override void SetContent(string newContent)
        {
            this._content = newContent;
        }
        private void OnInputStringGot(string inputString)
        {
            // Goes through the Content setter, so the change event fires when the text differs.
            this.Content = inputString;
            base.Selected = false;
        }
        public override void SetTextFont(TextFont newFont)
        {
            this.textFont = newFont;
        }
        [DisplayName("字体")]
        [Category("属性")]
        public override TextFont TextFont
        {
            get
            {
                return this.textFont;
            }
            set
            {
                if (!this.textFont.Equals(value))
                {
                    this.textFont = value;
                    if (this.textFontChanged != null)
                    {
                        this.textFontChanged(base.ID, this.textFont);
                    }
                }
            }
        }
        [DisplayName("文本颜色")]
        [Category("属性")]
        public Color TextColor
        {
            get
            {
                return this.textFont.Color;
            }
            set
            {
                // Changes Color on the current TextFont object itself, so holders of that instance
                // see the new color. The event then passes that same instance.
                if (value != this.textFont.Color)
                {
                    this.textFont.Color = value;
                    if (this.textFontChanged != null)
                    {
                        this.textFontChanged(base.ID, this.textFont);
                    }
                }
            }
        }

        public override bool AllowRotate
        {
            get
            {
                return false;
            }
        }
        public override void OnClick(IPaintPanel panel, CoordinateTransformatter transformatter)
        {
            base.OnClick(panel, transformatter);
            if (this.Selected && this.notMovedSinceClick)
            {
                // Converts Bounds through the transformatter, then to screen coordinates below, so
                // the dialog covers the box.
                Rectangle rectangle = transformatter.AntiTranslate(this.Bounds);
                ITextEditForm textEditForm = panel.CreateTextEditForm(this.Content, this.textFont);
                textEditForm.InputStringGot += new CbGeneric<string>(OnInputStringGot);
                textEditForm.Location = panel.PointToScreen(rectangle.Location);
                textEditForm.Size = rectangle.Size;
                if (textEditForm.ShowDialog())
                {
                    // If InputStringGot already set the same text, the setter's equality check
                    // prevents a second event.
                    this.Content = textEditForm.InputString;
                    this.Selected = false;
                }
            }
            // Set after the check, so the first click only arms editing for the next one.
            this.notMovedSinceClick = true;
        }
        public override void Move(int deltX, int deltY)
        {
            base.Move(deltX, deltY);
            this.notMovedSinceClick = false;
        }
        public override void Draw(ISysRender g)
        {
            // Text is drawn after the fill so it stays visible, and the selection boundary is
            // drawn last.
            g.DrawRectangle(this.LineColor, this.Rectangle, this.LineWidth, this.LineDash);
            g.FillRectangle(this.FilledColor, this.Rectangle);
            g.DrawString(this.TextColor, this.textFont.FontName, this.textFont.FontSize, this.Rectangle, this._content);
            base.DrawBoundaryOnSelected(g);
        }
    }
}
