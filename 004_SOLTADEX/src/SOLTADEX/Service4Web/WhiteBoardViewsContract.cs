using System.Collections.Generic;

namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// 通知多个视图消息
    /// </summary>
    public class WhiteBoardViewsContract:IBaseContract
    {
        /// <summary>
        /// 消息的接受者
        /// </summary>
        public string DestID { get; set; }

        /// <summary>
        /// 视图ID
        /// </summary>
        public List<string> ViewIDs { get; set; }
    }
}
