using System.Drawing;
using ESBasic;

namespace SOLTADEX.Passive
{
    /// <summary>
    /// Source of received video frames, each tagged with a string ID.
    /// </summary>
    public interface IVideoConnector
    {
        event CbGeneric<string, byte[]> NewFrameReceived;

        Size VideoSize { get; }
    }
}
