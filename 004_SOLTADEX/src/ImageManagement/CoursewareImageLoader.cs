/*
 * Loads courseware images by passing each file path to the shared UI dispatcher's LoadImage and
 * returning its result unchanged.
 */
using SOLTADEX.Passive.WhiteBoard;
namespace ImageManagement
{
    internal class CoursewareImageLoader : SOLTADEX.Passive.WhiteBoard.BaseCoursewareImageManager
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override SOLTADEX.Passive.SoltadexImage LoadImageFromFile(string filePath)
        {
            return SOLTADEX.GlobalUtil.UiDispatcher.LoadImage(filePath);
        }
    }
}
