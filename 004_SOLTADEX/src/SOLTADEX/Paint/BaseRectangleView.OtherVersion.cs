using System;
using SOLTADEX.Passive;
using System.Drawing;


namespace SOLTADEX.Paint
{
    /// <summary>
    /// 矩形,椭圆,方框等的公共类
    /// </summary>
    [Serializable]
    public abstract class BaseRectangleView:BaseMoveView 
    {
        /// <summary>
        /// 构造器
        /// </summary>
        public BaseRectangleView()
        {
           
        }

        /// <summary>
        /// 构造器1
        /// </summary>
        /// <param name="rect"></param>
        public BaseRectangleView(Rectangle rect) : base(rect, false)
        {
           
        }

        /// <summary>
        /// 构造器2
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="allowRotate"></param>
        public BaseRectangleView(Rectangle rect, bool allowRotate) : base(rect, allowRotate)
        {
            
        }

        //实现接口属性
        public override bool IsValidate
        {
            get 
            {
                // The shape is valid if either side exceeds 3, so a 10x0 line still counts but a
                // 3x3 shape does not.
                return this.Rectangle.Width > 3 || this.Rectangle.Height>3; 
            }
        }

        /// <summary>
        /// 画图形
        /// </summary>
        /// <param name="g"></param>
        public override abstract void Draw(ISysRender g);
    }
}
