using ESBasic;
using System;

namespace SOLTADEX.Passive.Audio
{
    /// <summary>
    /// Audio source with start and stop control; errors arrive by event and not as thrown
    /// exceptions.
    /// </summary>
    public interface IAudioCapturer : IDisposable
    {
        /// <summary>
        /// When true, AudioCaptured carries encoded audio rather than raw samples.
        /// </summary>
        bool IsEncodedAudioData { get; }

        event CbGeneric<byte[]> AudioCaptured;

        event CbGeneric<Exception> AudioError;

        bool IsAudioCapturing { get; }

        void StartAudio();

        void StopAudio();
    }
}
