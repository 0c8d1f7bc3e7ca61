using System;
using ESBasic.ObjectManagement;



namespace Decoding {
    internal class SpeexDecoder : AudioCodec, System.IDisposable {
        private IntPtr decoderHandle;

        private int decodedFrameSize;

        private object syncLock;

        private volatile bool isDisposed;

        /// <summary>
        /// decoderBufferSize is the byte length of one decoded 20 ms frame of 16-bit mono PCM, which
        /// gives the sample rate.
        /// </summary>
        public SpeexDecoder(int decoderBufferSize) {
            this.syncLock = new object();
            this.decodedFrameSize = decoderBufferSize;
            this.decoderHandle = App.Platform.PlatformLocator.Platform().AllocateBuffer(decoderBufferSize / 2 * 50, decoderBufferSize / 2);
        }

        public bool IsDisposed {
            get { return this.isDisposed; }
        }

        public void Dispose() {
            lock (this.syncLock) {
                if (this.isDisposed) {
                    return;
                }
                // Set before the handle is destroyed, so any Decode waiting on the lock returns
                // null instead of using it.
                this.isDisposed = true;
                App.Platform.PlatformLocator.Platform().FreeBuffer(this.decoderHandle);
            }
        }

        /// <summary>
        /// 解码
        /// </summary>
        /// <param name="raw">待解码的语音数据</param>
        /// <returns>解码后数据</returns>
        public byte[] Decode(byte[] raw) {
            byte[] result;
            lock (this.syncLock) {
                if (this.isDisposed) {
                    result = null;
                } else {
                    if (raw.Length == 0) {
                        // Empty input skips the codec and returns the AudioConstants.pcmSamples
                        // array itself, not a copy.
                        result = AudioCapture.AudioConstants.pcmSamples;
                    } else {
                        try {
                            byte[] array = new byte[this.decodedFrameSize];
                            // The whole decodedFrameSize buffer is returned, whatever the codec
                            // wrote.
                            App.Platform.PlatformLocator.Platform().FillBuffer(this.decoderHandle, raw, raw.Length, array);
                            result = array;
                        } catch (System.Exception) {
                            // Null means a codec failure, as it does after disposal.
                            result = null;
                        }
                    }
                }
                return result;
            }
        }
    }
}
