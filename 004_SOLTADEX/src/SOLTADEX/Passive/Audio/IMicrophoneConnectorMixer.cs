using ESBasic;

namespace SOLTADEX.Passive.Audio
{
    /// <summary>
    /// Mixes audio from several microphone connectors, each keyed by owner ID.
    /// </summary>
    public interface IMicrophoneConnectorMixer
    {
        /// <summary>
        /// The string argument is an owner ID, paired with the mixed audio bytes.
        /// </summary>
        event CbGeneric<string, byte[]> AudioMixed;

        void AddMicrophoneConnector(MicrophoneConnector mc);

        void RemoveMicrophoneConnector(string ownerID);

        void Dispose();
    }
}
