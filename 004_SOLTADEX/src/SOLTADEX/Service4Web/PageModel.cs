using System.Collections.Generic;
using SOLTADEX.Passive;
using SOLTADEX.Paint;

namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// SOLTADEX Web端标注板的数据模型
    /// </summary>
    public class PageModel
    {
        /// <summary>
        /// Nothing here is created by the class; each member starts null.
        /// </summary>
        public List<IView> ViewList { get; set; }

        public PictureView BackPictureView { get; set; }

        public SoltadexImage BackImage { get; set; }
    }
}
