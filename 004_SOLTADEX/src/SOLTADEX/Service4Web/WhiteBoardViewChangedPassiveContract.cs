/*
 * Server-pushed notice that views on a page changed, carrying only the view IDs and not their
 * contents.
 */
using System.Collections.Generic;

namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// 视图发生变化后，服务器主动发出该依赖。
    /// </summary>
    public class WhiteBoardViewChangedPassiveContract : IBaseContract
    {
        public int PageID { get; set; }

        //视图列表
        public List<string> ViewIDs { get; set; }
    }
}
