/*
 * Holds an image's data object and its pixel size. Callers must keep the width and height
 * multiples of 8, since the setters store any value unchanged.
 */
using System.Drawing;

namespace SOLTADEX.Passive
{
    /// <summary>
    /// 图片信息。
    /// </summary>
    public class SoltadexImage
    {
        object target;
        Size size; 

        /// <summary>
        /// 存储了图片数据的目标对象。
        /// </summary>
        public object Target
        {
            get { return this.target; }
            set { this.target = value; }
        }

        /// <summary>
        /// 图片大小(宽度、高度)。目前高度和宽度必须是8的倍数。
        /// </summary>
        public Size Size
        {
            get { return this.size; }
            set { this.size = value; }
        }
    }
}
