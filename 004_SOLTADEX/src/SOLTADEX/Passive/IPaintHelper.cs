using System.Drawing;
using ESBasic;

namespace SOLTADEX.Passive
{
    /// <summary>
    /// UI platform operations that the core calls without depending on a UI framework.
    /// GetCurrentPageImage, which takes the client's whiteboard connector, is in
    /// IPaintHelper.WhiteBoard.cs and comes into the build with DynamicWhiteBoardConnector.
    /// </summary>
    public partial interface IPaintHelper
    {
        Rectangle GetScreenBounds4Capture(int screenIndex);

        /// <summary>
        /// Queues the action on the UI thread and returns at once.
        /// </summary>
        void ActionOnUI(CbGeneric act);

        /// <summary>
        /// Runs the action on the UI thread and waits for it to finish.
        /// </summary>
        void ActionOnUISync(CbGeneric act);

        void DiposeImage(SoltadexImage img);

        SoltadexImage RotateImage(SoltadexImage img, int angle);

        /// <summary>
        /// Rescales the image so its longer side is at most maxLength.
        /// </summary>
        SoltadexImage Zoom(SoltadexImage origin, int maxLength);

        SoltadexImage ConvertBytesToImage(byte[] data);

        byte[] ConvertImageToBytes(SoltadexImage img);

        /// <summary>
        /// Builds an image from raw 32-bit ARGB bytes of the given width and height.
        /// </summary>
        SoltadexImage ConstructARGB32Bitmap(byte[] coreData, int width, int height);

        SoltadexImage LoadImage(string path);

        void SaveImage(SoltadexImage img, string path);

        string ConvertImageToBase64String(SoltadexImage bmp);

        SoltadexImage ConvertBase64StringToImage(string strbase64);

        string GetFileToOpen(object parentWindow, string tip);

        Point GetCursorPosition();

        /// <summary>
        /// Returns the cursor object native to the UI framework, typed as object.
        /// </summary>
        object ConvertSoltadexCursor(SoltadexCursor cursor);

        void DrawMouseCursorOnImage(SoltadexImage img, Point location);

        void SetPaintType(bool type);
    }
}
