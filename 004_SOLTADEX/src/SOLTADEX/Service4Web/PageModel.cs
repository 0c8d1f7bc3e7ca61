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
        /// Takes the page's own view list, fixed background view and background image, not copies.
        /// </summary>
        public PageModel(Page page)
        {
            this.ViewList = page.ViewList;
            this.BackPictureView = page.BackImagePictureView4GC;
            this.BackImage = page.BackImage;
        }

        public List<IView> ViewList { get; set; }

        public PictureView BackPictureView { get; set; }

        public SoltadexImage BackImage { get; set; }
    }
}
