/*
 * Lets the user drag out a rectangle and turns it into an ellipse shape. While the button is down,
 * Draw previews the ellipse inside the rectangle from the press point to the current point.
 * OnRelease makes an EllipseView with the tool's line and fill settings, registers it and calls
 * AfterViewCreated, but only for a rectangle at least 10 by 10.
 */
using System.Drawing;
using SOLTADEX.Paint;
using SOLTADEX.Passive;
using ESBasic.Geometry;
using ESBasic;
using ESBasic.Loggers;

namespace EllipseTools
{
    /// <summary>
    /// 椭圆形状的渲染器
    /// </summary>
    internal class EllipseTool : DrawingToolBase
    {
        #region 构造函数

        public EllipseTool(IPage page, IPaintPanel panel) : base(page, panel) { }

        #endregion

        public override void OnPress(Point point)
        {
            base.OnPress(point);
        }

        public override void OnRelease(Point point)
        {
            base.OnRelease(point);

            #region 产生椭圆

            Rectangle rect = GeometryHelper.CreateRectangle(m_startPoint, point);
            // A 40 by 6 rectangle fails this test, so nothing is registered and the screen is only
            // refreshed.
            if (rect.Width >= 10 && rect.Height >= 10)
            {
                EllipseView view = new EllipseView(rect);
                view.LineColor = this.LineColor;
                view.LineWidth = this.LineWidth;
                view.LineDash = this.LineDash;
                view.FilledColor = this.FilledColor;

                ViewRegistry.NewView(view);//保存到一个新的View中。

                //清除路径、刷新
                ScreenHost.Refresh();

                AfterViewCreated();
            }
            else
            {
                ScreenHost.Refresh();
            }

            #endregion
        }

        public override void Draw(ISysRender render)
        {
            if (m_isDown)
            {
                render.DrawEllipse(LineColor, GeometryHelper.CreateRectangle(m_startPoint, m_ePoint), LineWidth, LineDash);
            }
        }
    }
}
