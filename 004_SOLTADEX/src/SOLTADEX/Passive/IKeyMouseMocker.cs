using System.Drawing;

namespace SOLTADEX.Passive
{
    /// <summary>
    /// Replays remote mouse and keyboard input on the local machine.
    /// </summary>
    public interface IKeyMouseMocker
    {
        void MouseClickEvent(bool leftButton, bool isDown, Point location);

        void MouseMoveEvent(Point location);

        void MouseWheelEvent(int delt);

        /// <summary>
        /// keyVale is a one-byte virtual-key code; down tells press from release.
        /// </summary>
        void KeybdEvent(byte keyVale, bool down);
    }
}
