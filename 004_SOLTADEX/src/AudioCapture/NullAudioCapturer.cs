namespace AudioCapture
{
    using System;
    using System.Threading;
    using ESBasic;
    using SOLTADEX.Passive.Audio;

    /// <summary>
    /// Stands for an absent device (microphone index -1, or the sound card's own output): while started
    /// it gives a silent 20 ms frame every 20 ms, so a mix with it keeps the capture rate.
    /// </summary>
    internal class NullAudioCapturer : IAudioCapturer
    {
        private Timer timer;

        public bool IsEncodedAudioData
        {
            get { return false; }
        }

        public event CbGeneric<byte[]> AudioCaptured;

        public event CbGeneric<Exception> AudioError;

        public bool IsAudioCapturing
        {
            get { return this.timer != null; }
        }

        public void StartAudio()
        {
            if (this.timer == null)
            {
                this.timer = new Timer(this.OnTick, null, 20, 20);
            }
        }

        public void StopAudio()
        {
            this.timer?.Dispose();
            this.timer = null;
        }

        private void OnTick(object state)
        {
            this.AudioCaptured?.Invoke(new byte[AudioConstants.pcmSamples.Length]);
        }

        public void Dispose()
        {
            this.StopAudio();
        }
    }
}
