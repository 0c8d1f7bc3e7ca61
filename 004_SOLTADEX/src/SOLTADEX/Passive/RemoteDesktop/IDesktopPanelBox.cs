using ESBasic;

namespace SOLTADEX.Passive.RemoteDesktop
{
    /// <summary>
    /// 含IDesktopPanel的容器。
    /// </summary>
    public interface IDesktopPanelBox
    {
        /// <summary>
        /// Gives the desktop panel held inside this container.
        /// </summary>
        IDesktopPanel GetInnerPanel();
    }
}
