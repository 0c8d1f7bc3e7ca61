using System;
using System.Drawing;
using ESBasic;

namespace SOLTADEX.Passive.RemoteDesktop
{
    /// <summary>
    /// Panel that shows a remote desktop, with software or GPU rendering.
    /// </summary>
    public interface IDesktopPanel : IPanel
    {
        /// <summary>
        /// 参数argb，需要被编码传递，所以不会涉及GPU渲染。
        /// </summary>
        /// <param name="argb"></param>
        /// <param name="imgSize"></param>
        /// <param name="panelRenderRect"></param>
        /// <param name="para"></param>
        /// <param name="cursorLocation"></param>
        void DrawImage(byte[] argb, Size imgSize, Rectangle panelRenderRect, VideoParameters para, Point? cursorLocation);

        void SetImageRect(Rectangle imageRect);

        //--------------GpuRendering-------------------------

        IntPtr GetWindowHandle();

        /// <summary>
        /// Maps a rectangle from panel coordinates into the coordinates the GPU renderer uses.
        /// </summary>
        Rectangle Translate4GpuRender(Rectangle rectFromCurPanelOrigin);

        void ClearImage();//清楚界面上的图像

        /// <summary>
        /// Must be called only after the panel is valid; useGpu picks the render path.
        /// </summary>
        void PrepairRendering(bool useGpu);//在Panel有效后调用。
    }
}
