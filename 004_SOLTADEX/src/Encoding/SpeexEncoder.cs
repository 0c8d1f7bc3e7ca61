using System;
using System.Threading;
using Codecs;
using ESBasic.ObjectManagement;

namespace Encoding
{
    /// <summary>
    /// Encodes exactly one raw frame per call through a native handle; the lock serialises encoding
    /// with disposal.
    /// </summary>
    internal class SpeexEncoder:AudioEncoder, IDisposable
    {
        private BatchQueue<byte> batchQueue;
        private IntPtr encoderHandle;
        private int rawFrameSize;
        private int encodedBufferSize;
        private object syncLock;
        private volatile bool isDisposed;

        /// <summary>
        /// encoderBufferSize is the byte length of one 20 ms frame of 16-bit mono PCM, which gives the
        /// sample rate; bitRate is the Speex quality that sets the encoded bit rate.
        /// </summary>
        public SpeexEncoder(int encoderBufferSize, int bitRate)
        {
            this.syncLock = new object();
            this.rawFrameSize = encoderBufferSize;
            this.encodedBufferSize = encoderBufferSize;
            this.encoderHandle = App.Platform.PlatformLocator.Platform().CreateTranscoder(1, encoderBufferSize / 2 * 50, bitRate, encoderBufferSize / 2, false, true);
        }

        public bool IsDisposed
        {
            get { return this.isDisposed; }
        }

        public void Dispose()
        {
            lock (this.syncLock)
            {
                if (this.isDisposed)
                {
                    return;
                }
                // Set before the handle is destroyed, so any Encode waiting on the lock returns
                // null instead of using it.
                this.isDisposed = true;
                // The lock is held during this pause, so concurrent Encode calls block until
                // disposal completes.
                Thread.Sleep(500);
                App.Platform.PlatformLocator.Platform().DisposeTranscoder(this.encoderHandle);
            }
        }

        /// <summary>
        /// 编码
        /// </summary>
        /// <param name="raw">待编码的语音数据</param>
        /// <returns></returns>
        public byte[] Encode(byte[] raw)
        {
            byte[] result;
            lock (this.syncLock)
            {
                if (this.isDisposed)
                {
                    result = null;
                }
                else
                {
                    // A wrong-length frame throws rather than returning null.
                    if (raw.Length != this.rawFrameSize)
                    {
                        throw new ArgumentException(string.Format(Resources.ResourceStringDecoder.DecodeResourceString(16558), raw.Length));
                    }
                    try
                    {
                        byte[] array = new byte[this.encodedBufferSize];
                        int num = App.Platform.PlatformLocator.Platform().GetBitrate(this.encoderHandle, raw, array);
                        // Zero encoded bytes yields an empty array, distinct from null, which
                        // means disposed or a codec failure.
                        if (num == 0)
                        {
                            result = new byte[0];
                        }
                        else
                        {
                            // Trims the oversized buffer to the length the codec reported.
                            byte[] array2 = new byte[num];
                            Buffer.BlockCopy(array, 0, array2, 0, num);
                            result = array2;
                        }
                    }
                    catch (Exception)
                    {
                        result = null;
                    }
                }
            }
            return result;
        }
    }
}
