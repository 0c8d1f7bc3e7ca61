using System.Collections.Generic;

namespace SOLTADEX.Service4Web
{
    /// <summary>
    ///移动多个视图消息
    /// </summary>
    public class MoveViewsContract : MoveSlectedViewsContract
    {      
        /// <summary>
        /// 视图ID
        /// </summary>
        public List<string> ViewIDs { get; set; }
    }
}
