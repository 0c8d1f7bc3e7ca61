using System;
using System.Runtime.InteropServices;
using App.Platform;
using SOLTADEX.Passive.Core;

namespace AudioBridge {
    /// <summary>
    /// Callback delegates stay in static fields so they are not collected while native code still
    /// calls them.
    /// </summary>
    class AudioStreamBridge {
        private static CbAudioIn audioIn;
        private static CbAudioOut audioOut;
        private static bool isRunning = false;
        private static int frameSize = 320;

        /// <summary>
        /// Zero-filled frame that playback sends when no data is queued.
        /// </summary>
        private static byte[] silentFrame = new byte[frameSize];

        private static IAudioBufferSink bufferHandler;
        public static void SetBufferHandler(IAudioBufferSink handler) => bufferHandler = handler;

        public static void StartAudio() {
            if (isRunning == true)
                return;

            audioIn = new CbAudioIn(OnCaptureData);

            audioOut = new CbAudioOut(OnPlaybackData);

            // isRunning is set only after this succeeds, so a failed start can be retried.
            if (!PlatformLocator.Platform().BindAudioCallbacks(audioIn, audioOut))
                throw new Exception("Cannot start audio modules.");

            isRunning = true;
        }

        /// <summary>
        /// The device drops the bound callbacks when it is closed, so the next StartAudio binds them again.
        /// </summary>
        public static void StopAudio() {
            isRunning = false;
        }

        public static void OnCaptureData(nint buffer, ref int size, long timestamp) {
            byte[] frame = new byte[frameSize];
            // Always takes frameSize bytes, whatever size the native side reports.
            Marshal.Copy(buffer, frame, 0, frameSize);
            if (bufferHandler != null) {
                bufferHandler.PushRawAudio(frame);
            }
        }
        public static void OnPlaybackData(nint buffer, ref int size) {
            byte[] frame = null;
            if (bufferHandler != null)
                frame = bufferHandler.PullEncodedPacket();

            if (frame == null)
                frame = silentFrame;

            // Reports frameSize back to the native caller as the amount written.
            Marshal.Copy(frame, 0, buffer, size = frameSize);
        }
    }
}
