using System;
using System.Drawing;
using ESBasic;
using SOLTADEX.Passive.Video;

namespace SOLTADEX.Passive.Video
{
    /// <summary>
    /// Panel that shows camera video, with software or GPU rendering.
    /// </summary>
    public interface ICameraPanel
    {
        event CbGeneric PanelSizeChanged;

        Size PanelSize { get; }

        /// <summary>
        /// Draws RGBA frame bytes of imgSize into destRect.
        /// </summary>
        void DrawImage(byte[] rgba, Size imgSize, Rectangle destRect, VideoParameters para);

        //--------------GpuRendering-------------------------

        IntPtr GetWindowHandle();

        /// <summary>
        /// Maps a rectangle from panel coordinates into the coordinates the GPU renderer uses.
        /// </summary>
        Rectangle Translate4GpuRender(Rectangle rectFromCurPanelOrigin);

        void ClearImage();//清楚界面上的图像

        void PrepairRendering(bool useGpu);//在Panel有效后调用。
    }
}
