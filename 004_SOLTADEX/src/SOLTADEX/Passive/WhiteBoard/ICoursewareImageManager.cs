using System;
using System.Collections.Generic;

namespace SOLTADEX.Passive.WhiteBoard
{
    public interface ICoursewareImageManager : IDisposable
    {
        /// <summary>
        /// With lazyLoad set, images are loaded only when a page is requested.
        /// </summary>
        void Reset(List<string> imageList, bool lazyLoad);

        SoltadexImage GetCoursewareImage(int pageIndex);
    }
}
