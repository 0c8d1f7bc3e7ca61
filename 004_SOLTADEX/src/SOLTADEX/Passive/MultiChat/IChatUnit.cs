using ESBasic;
using SOLTADEX.Passive.Core;
using SOLTADEX.Passive.Video;
using SOLTADEX.Passive.Audio;

namespace SOLTADEX.Passive.MultiChat
{
    /// <summary>
    /// One member's audio and video connectors inside a chat group.
    /// </summary>
    public interface IChatUnit
    {
        string MemberID { get; }

        /// <summary>
        /// Tells whether this unit is still usable.
        /// </summary>
        bool Valid { get; }

        object Tag { get; set; }

        DynamicCameraConnector DynamicCameraConnector { get; }

        MicrophoneConnector MicrophoneConnector { get; }

        void Close();
    }
}
