/*
 * Holds the drag state and line style shared by drawing tools. OnMouseDown puts both points at the
 * cursor and sets isFinished, which then marks a pressed button. OnMouseMove records the end point
 * and sets isDirty so that Draw shows a preview, and OnMouseUp clears both flags. Subclasses
 * override these handlers, usually calling them first, and read startPoint, endPoint and the style
 * properties to build views on the page.
 */
using System.Drawing;
using SOLTADEX.Passive;
using SOLTADEX.Paint;

namespace ViewBases
{
    abstract class ToolBase
    {
        protected Point startPoint, endPoint;

        protected IPaintPanel paintPanel;
        protected IPage page;
        protected bool isFinished, isDirty;

        protected ToolBase(IPage page, IPaintPanel paintPanel)
        {
            this.page = page;
            this.paintPanel = paintPanel;
        }

        /// <summary>
        /// Switches the page that later views go to; the paint panel stays the same.
        /// </summary>
        public void SetPage(IPage page) { this.page = page; }

        public virtual void OnMouseDown(Point cursor)
        {
            this.isDirty = false;
            this.startPoint = cursor;
            this.endPoint = cursor;
            this.isFinished = true;
        }

        public virtual void OnMouseMove(Point cursor)
        {
            this.isDirty = true;
            this.endPoint = cursor;
            this.paintPanel.Refresh();
        }

        public virtual void OnMouseUp(Point cursor)
        {
            this.isFinished = false;
            this.isDirty = false;
        }

        public virtual void Draw(ISysRender g)
        {
            // Nothing is drawn after a press until the first move.
            if (!this.isDirty)
                return;

            // Default preview: a rectangle spanning the press point and the current cursor, in the
            // tool's line style.
            g.DrawRectangle(this.LineColor, ESBasic.Geometry.GeometryHelper.CreateRectangle(this.startPoint, this.endPoint), this.LineWidth, this.LineDash);
        }

        #region attribute
        /// <summary>
        /// Puts both points back at the origin.
        /// </summary>
        protected  void ResetPoints() 
        {
            this.startPoint = new Point(0, 0);
            this.endPoint = new Point(0, 0);
        }

        private Color lineColor = Color.Black;

        private Color filledColor = Color.White;

        /// <summary>
        /// Stays 0 until LineWidth is assigned.
        /// </summary>
        private float lineWidth;

        private bool lineDash;

        public  Color LineColor
        {
            get { return this.lineColor; }
            set { this.lineColor = value; }
        }

        public  Color FilledColor
        {
            get { return this.filledColor; }
            set { this.filledColor = value; }
        }

        public float LineWidth
        {
            get { return this.lineWidth; }
            set { this.lineWidth = value; }
        }

        public  bool LineDash
        {
            get { return this.lineDash; }
            set { this.lineDash = value; }
        }

        #endregion
    }
}
