using System.Collections.Generic;
using System.Drawing;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// Receives every whiteboard edit as a callback; nearly all of them are scoped to a page ID.
    /// </summary>
    public interface IWorkInputs
    {
        void OnViewAdded(int pageID, IView view);

        void OnViewRemoved(int pageID, string viewID);

        /// <summary>
        /// Every view in the list moves by the same deltX and deltY offset.
        /// </summary>
        void OnViewsMoved(int pageID, List<string> views, int deltX, int deltY);

        /// <summary>
        /// endPt is where the resize drag finished.
        /// </summary>
        void OnViewResized(int pageID, IResizeAction action, Point endPt);

        void OnTagChanged(int tagType, string tag);

        void OnViewRotated(int pageID, string viewID, RotateAngle angle);

        void OnPictureViewSetAsBackImage(int pageID, string viewID);

        void OnViewTopMost(int pageID, string viewID);

        void OnViewBotMost(int pageID, string viewID);

        void OnViewTopStep(int pageID, string viewID);

        void OnViewBotStep(int pageID, string viewID);

        void OnLineWidthChanged(int pageID, string viewID, float t2);

        void OnLineDashChanged(int pageID, string viewID, bool t2);

        void OnLineColorChanged(int pageID, string viewID, Color t2);

        void OnFilledColorChanged(int pageID, string viewID, Color t2);

        void OnTextFontChanged(int pageID, string viewID, TextFont t2);

        void OnContentChanged(int pageID, string viewID, string content);

        void OnPageRemoved(int pageID);

        /// <summary>
        /// Pages are added as whole objects but removed by ID alone.
        /// </summary>
        void OnPageAdded(Page page);

        void OnPageCleared(int pageID);

        void OnWorkCleared();

        /// <summary>
        /// This takes a page index, while the other callbacks take a page ID.
        /// </summary>
        void OnCurrentPageIndexChanged(int pageIndex);
    }
}
