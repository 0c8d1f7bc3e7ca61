/*
 * Holds the reply to a connection attempt: the result, the video size, the control and output
 * flags, the machine type and a free-form Tag string.
 */
using SOLTADEX.Passive;
using SOLTADEX.Passive.Video;
using System.Drawing;

namespace SOLTADEX.Contracts
{
    public class ConnectResponseContract
    {
        public ConnectResult Result { get; set; }
        public Size VideoSize { get; set; }
        public bool AllowControl { get; set; }
        public bool Output { get; set; }
        public MachineType MachineType { get; set; }
        public string Tag { get; set; }
    }

    /// <summary>
    /// Holds only a screen count. Nothing in this code converts it to or from the Tag string.
    /// </summary>
    public class ConnectResponseTag
    {
        public int ScreenCount { get; set; }
    }
}
