using SOLTADEX.Paint;

namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// 调整单个视图大小消息
    /// </summary>
    public class ResizeSinglePointViewContract : IBaseContract
    {

        /// <summary>
        /// 消息的接受者
        /// </summary>
        public string DestID { get; set; }

        /// <summary>
        /// 视图ID
        /// </summary>
        public string ViewID { get; set; }

        /// <summary>
        /// 单控制点的索引。0代表是左上角的点，其他的点依序是以时针排列。
        /// </summary>
        public int SinglePointIndex { get; set; }

        /// <summary>
        /// 变化后的X横坐标值
        /// </summary>
        public int EndX { get; set; }

        /// <summary>
        /// 变化后的Y纵坐标值
        /// </summary>
        public int EndY { get; set; }
    }
}
