using System;

using Codecs;

namespace SOLTADEX.Passive.Audio
{
    /// <summary>
    /// 空的音频编码器。
    /// </summary>
    public class EmptyAudioEncoder : AudioEncoder, IDisposable
    {
        /// <summary>
        /// 对象是否已经被Disposed.
        /// </summary>
        public bool IsDisposed { get; set; } = false;

        #region IDisposable 成员

        /// <summary>
        /// 回收资源。
        /// </summary>
        public void Dispose()
        {
            // This only sets the flag; nothing is released.
            this.IsDisposed = true;
        }

        #endregion

        #region AudioEncoder 成员

        /// <summary>
        /// 编码，始终返回null。
        /// </summary>
        public byte[] Encode(byte[] data)
        {
            // Always returns null, whatever the input, so no encoded bytes ever come out.
            return null;
        }

        #endregion
    }
}
