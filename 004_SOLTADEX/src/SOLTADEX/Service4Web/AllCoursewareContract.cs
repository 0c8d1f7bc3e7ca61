/*
 * Data contract carrying an owner's courseware list together with information on the current
 * courseware file.
 */
using SOLTADEX.Contracts;
using System.Collections.Generic;

namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// 自身课件列表
    /// </summary>
    public class AllCoursewareContract : IBaseContract
    {
        public string OwnerID { get; set; }//课件所有者

        /// <summary>
        /// This is an unvalidated auto-property that stays null until a caller assigns it.
        /// </summary>
        public List<CoursewareItem> Items { get; set; }

        public CurrentCoursewareFileInfo CurrentCourseware { get; set; }
    }
}
