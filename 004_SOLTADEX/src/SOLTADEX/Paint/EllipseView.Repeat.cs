/*
 * Renders an ellipse inside the view's rectangle, drawing the outline, then the fill, then the
 * selection boundary when selected.
 */
using System;
using System.Drawing;
using SOLTADEX.Passive;

namespace SOLTADEX.Paint
{
    [Serializable]
    public class EllipseView : BaseRectangleView
    {
        public EllipseView()
        { }

        public EllipseView(Rectangle rect) : base(rect, false)
        { }

        public override ViewType ViewType
        {
            get { return ViewType.Ellipse; }
        }

        public override void Draw(ISysRender g)
        {
            g.DrawEllipse(LineColor, Rectangle, LineWidth, LineDash);

            g.FillEllipse(FilledColor, Rectangle);

            // The boundary is drawn last, so it lands on top of the outline and fill.
            if (IsSelected)
            {
                DrawBoundaryOnSelected(g);
                return;
            }
        }
    }
}
