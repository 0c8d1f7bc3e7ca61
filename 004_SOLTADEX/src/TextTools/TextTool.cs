/*
 * Turns a drag into a text note. On release the dragged rectangle is widened to a minimum size and
 * kept in currentDefinedRec. It is mapped through the coordinate transformer and PointToScreen to
 * place and size a text edit dialog. Confirmed text that is not blank becomes a TextView at the
 * page rectangle. The dialog's InputStringGot event goes to OnInputStringGot, which builds a
 * TextView from the stored rectangle.
 */
using System;
using System.Drawing;
using ESBasic;
using SOLTADEX.Paint;
using ESBasic.Geometry;

namespace TextTools
{
    //文本注释，一定是先定义了宽度
    class TextTool : ViewBases.ToolBase
    {
        /// <summary>
        /// Gives the rectangle, through AntiTranslate, that positions and sizes the edit dialog.
        /// The view itself keeps the untransformed rectangle.
        /// </summary>
        private SOLTADEX.Paint.CoordinateTransformatter m_coordinateTransformatter;

        public TextTool(IPage page, IPaintPanel paintPanel, SOLTADEX.Paint.CoordinateTransformatter coordinateTransformatter)
            : base(page, paintPanel)
        {
            this.m_coordinateTransformatter = coordinateTransformatter;
        }

        public System.Drawing.Size MinimumSize
        {
            get { return this.m_minimumSize; }
            set { this.m_minimumSize = value; }
        }
        private SOLTADEX.Paint.TextFont m_textFont = new SOLTADEX.Paint.TextFont();

        public SOLTADEX.Paint.TextFont TextFont
        {
            get { return this.m_textFont; }
            set { this.m_textFont = value; }
        }
        /// <summary>
        /// Default minimum of 80 by 20.
        /// </summary>
        private System.Drawing.Size m_minimumSize = new System.Drawing.Size(80, 20);

        public override void OnMouseDown(Point pDown)
        {
            base.OnMouseDown(pDown);

        }

        public override void OnMouseUp(Point pDown)
        {
            base.OnMouseUp(pDown);

            Rectangle defRec = GeometryHelper.CreateRectangle(this.startPoint, pDown);

            // With the 80 by 20 minimum, a 50 by 10 drag becomes 80 by 20 and a 50 by 40 drag
            // becomes 80 by 40. A 100 by 10 drag reaches the last branch and keeps its 10 height,
            // since height alone is never raised.
            if (defRec.Width < this.m_minimumSize.Width && defRec.Height < this.m_minimumSize.Height)  //必须满足这个条件，否则显示不了整个文本
            {
                defRec = new Rectangle(defRec.X, defRec.Y, this.m_minimumSize.Width, this.m_minimumSize.Height);
            }
            else if(defRec.Width < this.m_minimumSize.Width)
            {
                defRec = new Rectangle(defRec.X, defRec.Y, this.m_minimumSize.Width, defRec.Height);
            }
            else
            {
                defRec = new Rectangle(defRec.X, defRec.Y, defRec.Width, defRec.Height);
            }
                        
            // Kept in a field because OnInputStringGot receives only the text.
            this.currentDefinedRec = defRec;

            Rectangle screenRec = this.m_coordinateTransformatter.AntiTranslate(defRec);
            ITextEditForm form = this.paintPanel.CreateTextEditForm("", this.m_textFont);
            form.InputStringGot += new CbGeneric<string>(this.OnInputStringGot);
            form.Location = this.paintPanel.PointToScreen(new Point(screenRec.Left, screenRec.Top));
            form.Size = screenRec.Size;

            // A TextView is added only when the dialog returns true and the trimmed input is not
            // empty. It also takes the tool's font and fill.
            if (form.ShowDialog() && form.InputString.Trim() != "")
            {
                TextView view = new TextView(defRec, form.InputString);
                view.FilledColor = this.FilledColor;
                view.TextFont = this.m_textFont;
                this.page.NewView(view);
            }

            this.paintPanel.Refresh();
        }

        /// <summary>
        /// Handles the dialog's InputStringGot event. It places the view at the last rectangle
        /// stored by OnMouseUp.
        /// </summary>
        private void OnInputStringGot(string text)
        {
            TextView view = new TextView(this.currentDefinedRec, text);
            view.FilledColor = this.FilledColor;
            view.TextFont = this.m_textFont;
            this.page.NewView(view);
            this.paintPanel.Refresh();
        }

        internal static bool AllowsResize()
        {
            return true;
        }

        internal static bool AllowsRotate()
        {
            return false;
        }

        private Rectangle currentDefinedRec;
    }
}
