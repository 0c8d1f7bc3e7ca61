/*
 * Data contract reporting one owner's courseware progress as a page count against a total page
 * count.
 */
namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// 课件进度
    /// </summary>
    public class CoursewareProgressChangedContract : IBaseContract
    {
        /// <summary>
        /// totalCount comes before pageCount, so swapped int arguments at a call site compile
        /// silently, and nothing checks that pageCount stays within totalCount.
        /// </summary>
        public CoursewareProgressChangedContract(string ownerID, int totalCount, int pageCount)
        {
            this.OwnerID = ownerID;
            this.TotalCount = totalCount;
            this.PageCount = pageCount;
        }

        /// <summary>
        /// 课件拥有者
        /// </summary>
        public string OwnerID { get; set; }

        /// <summary>
        /// 页数
        /// </summary>
        public int PageCount { get; set; }

        /// <summary>
        /// 总页数
        /// </summary>
        public int TotalCount { get; set; }
    }
}
