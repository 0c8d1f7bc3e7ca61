/*
 * Extends the move request with the IDs of the views to move.
 */
using System.Collections.Generic;

namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// 请求移动一组视图
    /// </summary>
    public class MoveViewsContract : MoveSlectedViewsContract
    {
        public List<string>? ViewIDs { get; set; } 
    }
}
