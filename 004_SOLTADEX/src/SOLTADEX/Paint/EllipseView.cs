/*
 * Draws an ellipse in the shape's rectangle and reports itself as ViewType.Ellipse, taking its
 * validity check and movement behaviour from BaseRectangleView.
 */
using System;
using System.Drawing;
using SOLTADEX.Passive;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 椭圆(3)
    /// </summary>
    [Serializable]
    public class EllipseView : BaseRectangleView 
    {
        //构造器
        public EllipseView()
        {

        }

        //构造器
        public EllipseView(Rectangle rect):base(rect,false)
        {
            
        }

        //实现接口属性
        public override ViewType ViewType
        {
            get
            {
                return ViewType.Ellipse;
            }
        }
        
        /// <summary>
        /// 画图形
        /// </summary>
        /// <param name="g"></param>
        public override void Draw(ISysRender g)
        {
            // The outline is drawn first, then the fill, then the base-class boundary step, so
            // whatever that step draws lies on top of the ellipse.
            g.DrawEllipse(this.LineColor, this.Rectangle, this.LineWidth, this.LineDash);
            g.FillEllipse(this.FilledColor, this.Rectangle);
            this.DrawBoundaryOnSelected(g);
           
        }

    }
}
