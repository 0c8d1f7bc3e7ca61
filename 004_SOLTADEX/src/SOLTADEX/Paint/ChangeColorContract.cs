/*
 * Serializable message that names one view on one page, by page number and view ID string,
 * together with the color to apply to it.
 */
using System;
using System.Drawing.Drawing2D;
using System.Drawing;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 设置颜色的协议
    /// </summary>
    [Serializable]
    public class ChangeColorContract
    {
        /// <summary>
        /// Stores the arguments as given; a null viewID stays null.
        /// </summary>
        public ChangeColorContract(int pageID, string viewID, Color color)
        {
            this.PageID = pageID;
            this.ViewID = viewID;
            this.Color = color;
        }

        /// <summary>
        /// 构造函数。
        /// </summary>
        public ChangeColorContract()
        {
        }
        /// <summary>
        /// 页面 ID。
        /// </summary>
        public int PageID
        {
            get;
            set;
        }

        /// <summary>
        /// View ID。
        /// </summary>
        public string ViewID
        {
            get;
            set;
        }

        /// <summary>
        /// 颜色。
        /// </summary>
        public Color Color
        {
            // Color is a struct, so an instance built with the parameterless constructor holds the
            // default, empty Color until this is set.
            get;
            set;
        }
    }
}
