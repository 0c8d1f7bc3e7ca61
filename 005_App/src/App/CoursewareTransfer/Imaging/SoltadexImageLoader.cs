/*
 * Loads an image file with CPF's Image.FromFile and wraps it in a SoltadexImage, overriding the
 * base manager's loading step, with Size copied from the loaded image's own pixel width and
 * height.
 */
namespace App.CoursewareTransfer.Imaging
{
    using CPF;
    using CPF.Drawing;
    using ESBasic;
    using ESBasic.Helpers;
    using SOLTADEX.CoursewareTransfer.Passive;
    using SOLTADEX.Passive;
    using SOLTADEX.Passive.WhiteBoard;

    internal class SoltadexImageLoader : BaseCoursewareImageManager
    {
        protected override SoltadexImage LoadImageFromFile(string path)
        {
            Image image = Image.FromFile(path);
            return new SoltadexImage()
            {
                Target = image,
                Size = new System.Drawing.Size(image.Width, image.Height)
            };
        }
    }
}
