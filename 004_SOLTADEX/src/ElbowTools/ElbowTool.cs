/*
 * Draws a three-segment connector between the press point and the release point: horizontal, then
 * vertical through the midpoint x, then horizontal again. Draw previews it while the button is
 * down, and OnRelease builds an ElbowView with the tool's line settings, registers it, refreshes
 * and calls AfterViewCreated.
 */
using SOLTADEX.Paint;
using SOLTADEX.Passive;
using System.Drawing;
using ESBasic;
using ESBasic.Loggers;

namespace ElbowTools
{
    internal class ElbowTool : DrawingToolBase
    {
        #region 构造函数

        public ElbowTool(IPage page, IPaintPanel panel) : base(page, panel) { }

        #endregion

        public override void OnRelease(Point point)
        {
            base.OnRelease(point);

            #region 产生折线

            ElbowView view = new ElbowView(m_startPoint, point);
            view.LineColor = this.LineColor;
            view.LineWidth = this.LineWidth;
            view.LineDash = this.LineDash;

            //保存到一个新的View中。
            ViewRegistry.NewView(view);

            //清除路径、刷新
            ScreenHost.Refresh();

            AfterViewCreated();

            #endregion
        }

        public override void Draw(ISysRender render)
        {
            if (m_isDown)
            {
                // Integer halving truncates; from (10,20) to (51,80) middle is 30, giving segments
                // (10,20)-(30,20), (30,20)-(30,80) and (30,80)-(51,80).
                int middle = (m_startPoint.X + m_ePoint.X) / 2;
                render.DrawLine(LineColor, LineWidth, new Point(middle, m_startPoint.Y), m_startPoint, false, LineArrowStyle.None);
                render.DrawLine(LineColor, LineWidth, new Point(middle, m_startPoint.Y), new Point(middle, m_ePoint.Y), false, LineArrowStyle.None);
                render.DrawLine(LineColor, LineWidth, new Point(middle, m_ePoint.Y), m_ePoint, false, LineArrowStyle.None);
            }
        }
    }
}
