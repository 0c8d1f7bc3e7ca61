using System;
using System.Drawing;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// Names the window technology the chat surface is hosted in.
    /// </summary>
    public enum WinRenderType
    {
        WPF, Winform
    }

    /// <summary>
    ///SurfaceView
    /// </summary>
    public interface IChatControl
    {
        Size RenderSize { get; }

        /// <summary>
        /// 可见性已经改变
        /// </summary>
        event Action<bool> VisiableChanged;

        /// <summary>
        ///  鼠标移动事件。
        /// </summary>
        event Action<Point> WhenMouseMove;

        event Action<Point> WhenMouseLeave;

        /// <summary>
        /// 鼠标按键事件
        ///   bool leftButton 是否左键按下事件
        ///   Point p 相对于控件的坐标
        /// </summary>
        event Action<bool, Point> WhenMouseDown;

        /// <summary>
        /// 鼠标松开事件
        ///   bool leftButton 是否左键按下事件
        ///   Point p 相对于控件的坐标
        /// </summary>
        event Action<bool, Point> WhenMouseUp;

        /// <summary>
        /// Raised when the surface is resized, so items can recompute their width and height.
        /// </summary>
        event Action<Size> RenderSurfaceSizeChanged;

        /// <summary>
        /// Carries the new vertical scroll offset of the surface.
        /// </summary>
        event Action<int> RenderSurfaceYScrollChanged;

        /// <summary>
        /// Requests a repaint of the whole surface.
        /// </summary>
        void InvalidateSurface();

        /// <summary>
        /// Sets the total scrollable height, normally the sum of item heights and spacing.
        /// </summary>
        void SetRenderTotalHeight(int totalHeight);

    }
}
