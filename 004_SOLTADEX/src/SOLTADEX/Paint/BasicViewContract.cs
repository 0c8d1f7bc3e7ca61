using ESBasic.Helpers;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 指定某页面上某个 View 的协议。
    /// </summary>
    public class BasicViewContract
    {
        public BasicViewContract(int pageID, string viewID)
        {
            this.PageID = pageID;
            this.ViewID = viewID;
        }

        /// <summary>
        /// 构造函数。
        /// </summary>
        public BasicViewContract()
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
            // The ViewID names a view only within the page given by PageID, and it is null until
            // set.
            get;
            set;
        }

    }
}
