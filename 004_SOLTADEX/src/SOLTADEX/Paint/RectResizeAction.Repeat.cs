using System;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 改变矩形大小的操作。
    /// </summary>
    [Serializable]
    public class RectResizeAction : BaseResizeAction
    {        

        /// <summary>
        /// 矩形热点的类型。
        /// </summary>
        public RectHotPointPosition RectHotPointPosition { get; set; }  
    }
}
