using System.Drawing;
using ESBasic;

namespace SOLTADEX.Passive
{
    /// <summary>
    /// UI-neutral panel that reports input events and exposes its scrolling state.
    /// </summary>
    public interface IPanel
    {
        event CbGeneric<bool, Point> MouseDown;

        event CbGeneric<bool, Point> MouseUp;

        event CbGeneric<Point> MouseMove;

        /// <summary>
        /// Carries the key code and a flag.
        /// </summary>
        event CbGeneric<int, bool> PreviewKeyDown;

        event CbGeneric<int> KeyDown;

        event CbGeneric<int> KeyUp;

        event CbGeneric<int> MouseWheel;

        event CbGeneric Scroll;

        event CbGeneric SizeChanged;

        Point AutoScrollPosition { get; set; }

        Size Size { get; set; }

        bool AutoScroll { get; set; }

        Size AutoScrollMinSize { get; set; }

        void ActionOnUI(CbGeneric action);
    }
}
