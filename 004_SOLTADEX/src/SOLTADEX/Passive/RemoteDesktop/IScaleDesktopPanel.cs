using ESBasic;

namespace SOLTADEX.Passive.RemoteDesktop
{
    public interface IScaleDesktopPanel
    {
        /// <summary>
        /// The desktop panel that this scaling wrapper contains.
        /// </summary>
        IDesktopPanel Core { get; }
    }
}
