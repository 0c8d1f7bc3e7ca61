using System;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 改变单个数据点的大小的操作。
    /// </summary>
    [Serializable]
    public class SinglePointResizeAction : BaseResizeAction
    {
        /// <summary>
        /// 数据点的下标
        /// </summary>
        public int SinglePointIndex { get; set; }
    }
}
