using System.Drawing;

namespace ScreenCapture
{
    /// <summary>
    /// The screen region a desktop capturer takes; the desktop owner reads it to map a guest's
    /// mouse points and changes it when a guest picks another screen.
    /// </summary>
    interface ScreenRegionMapper
    {
        Rectangle GetCaptureRegion();

        void ChangeCaptureRegion(int screenIndex, Rectangle? region, float remoteScale);
    }
}
