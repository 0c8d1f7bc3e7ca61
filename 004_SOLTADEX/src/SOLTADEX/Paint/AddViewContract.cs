namespace SOLTADEX.Paint
{
    /// <summary>
    /// 为新页面添加 View 的协议。
    /// </summary>
    [System.Serializable]
    public class AddViewContract
    {
        public AddViewContract(int pageID, IView view)
        {
            this.PageID = pageID;
            this.View = view;
        }

        /// <summary>
        /// 构造函数。
        /// </summary>
        public AddViewContract()
        {
        }

        /// <summary>
        /// 页面 ID。
        /// </summary>
        public int PageID
        {
            // This is 0 until set.
            get;
            set;
        }

        /// <summary>
        /// View。
        /// </summary>
        public IView View
        {
            // This is typed as the interface, so the concrete view assigned here must also be
            // serializable.
            get;
            set;
        }
    }
}
