/*
 * A text tool. When the rubber is set, it sizes an edit box from the dragged rectangle and opens a
 * modal text-edit form over that box. If the user confirms non-blank text, it adds a TextView with
 * the chosen font and fill color. The box size and font carry Category and DisplayName attributes
 * for property display. editRect keeps the last box so the form's InputStringGot handler can also
 * place a TextView there.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;
using System.Drawing.Drawing2D;

using ESBasic;
using SOLTADEX.Passive;
using SOLTADEX.Paint;

namespace App.Paint.TextEditing
{
    class TextEditShape : DrawingToolBase
    {
        private CoordinateTransformatter transformatter = new CoordinateTransformatter();
        private TextFont font = new TextFont();
        /// <summary>
        /// Minimum edit box of 80 by 20; smaller drags are enlarged toward it in PaintRubber.
        /// </summary>
        private Size textSize = new Size(80, 20);
        private Rectangle editRect;

        [Category("Span of the text"),
        DisplayName("Text Size")]
        public Size EditSize
        {
            get { return textSize; }
            set { textSize = value; }
        }

        [Category("Font of the text"),
        DisplayName("Text Font")]
        public TextFont TextFont
        {
            get { return font; }
            set { font = value; }
        }

        public TextEditShape(IPage parent, IPaintPanel holder)
            : base(parent, holder)
        {
        }


        public override void HandleClick(Point xy)
        {
            base.HandleClick(xy);
        }

        private void TextEditForm_InputStringGot(string str)
        {
            TextView textView = new TextView(this.editRect, str);
            textView.TextFont = this.font;
            textView.FilledColor = this.FilledColor;
            ViewRegistry.NewView(textView);
            ScreenHost.Refresh();
        }

        //////////////////////////// IFigure  /////////////////////
        public override void PaintRubber(Point xy)
        {
            base.PaintRubber(xy);

            Rectangle rubberRect = ESBasic.Geometry.GeometryHelper.CreateRectangle(this.LocationPoint, xy);
            // If both sides are under the minimum, both are raised; if only the width is, only the
            // width is raised; a wide but short drag keeps its height. For example, a 50x40 drag
            // becomes 80x40 and a 30x10 drag becomes 80x20.
            if (rubberRect.Width < this.textSize.Width && rubberRect.Height < this.textSize.Height)
            {
                rubberRect = new Rectangle(rubberRect.X, rubberRect.Y, this.textSize.Width, this.textSize.Height);
            }
            else if (rubberRect.Width < this.textSize.Width)
            {
                rubberRect = new Rectangle(rubberRect.X, rubberRect.Y, this.textSize.Width, rubberRect.Height);
            }

            //save the absolute rect
            this.editRect = rubberRect;
            // The form is placed using host-relative coordinates converted to screen coordinates,
            // while the view keeps the absolute rectangle.
            Rectangle hostRel = transformatter.AntiTranslate(rubberRect);

            ITextEditForm textEditForm = ScreenHost.CreateTextEditForm("", this.font);
            textEditForm.InputStringGot += TextEditForm_InputStringGot;
            textEditForm.Location = ScreenHost.PointToScreen(new Point(hostRel.Left, hostRel.Top));
            textEditForm.Size = hostRel.Size;
            // A cancelled dialog or whitespace-only input adds nothing, but the host is refreshed
            // either way.
            if (textEditForm.ShowDialog() && textEditForm.InputString.Trim() != "")
            {
                TextView textView = new TextView(rubberRect, textEditForm.InputString);
                textView.TextFont = this.font;
                textView.FilledColor = this.FilledColor;
                ViewRegistry.NewView(textView);
            }

            ScreenHost.Refresh();
        }
    }
}
