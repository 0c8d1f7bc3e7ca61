namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// 视图删除后，服务器主动发出该依赖。
    /// </summary>
    public class WhiteBoardViewRemovedPassiveContract : IBaseContract
    {
        /// <summary>
        /// Names one removed view, unlike the changed notice, which carries a list.
        /// </summary>
        public string OwnerID { get; set; }

        /// <summary>
        ///视图所在页面
        /// </summary>
        public int PageID { get; set; }

        /// <summary>
        /// 视图ID
        /// </summary>
        public string ViewID { get; set; }
    }
}
