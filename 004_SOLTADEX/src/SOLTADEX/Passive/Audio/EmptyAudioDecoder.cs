using System;
using Decoding;

namespace SOLTADEX.Passive.Audio
{
    /// <summary>
    /// 空的音频解码器，原样返回传入的数据。
    /// </summary>
    public class EmptyAudioDecoder : AudioCodec, IDisposable
    {
        /// <summary>
        /// 对象是否已经被Disposed.
        /// </summary>
        public bool IsDisposed { get; set; } = false;

        #region AudioCodec 成员

        /// <summary>
        /// 解码，原样返回传入的数据。
        /// </summary>
        public byte[] Decode(byte[] data)
        {
            // Returns the same array, not a copy, so later changes to it reach the caller.
            return data;
        }

        #endregion

        #region IDisposable 成员

        /// <summary>
        /// 回收内存。
        /// </summary>
        public void Dispose()
        {
            // This only sets the flag; nothing else is released.
            this.IsDisposed = true;
        }

        #endregion
    }
}
