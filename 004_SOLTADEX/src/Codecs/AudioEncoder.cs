/*
 * Disposable encoder that turns linear sample bytes into encoded bytes and exposes its disposed
 * state.
 */
using System;

namespace Codecs
{
    /// <summary>
    /// 声音数据编码接口。
    /// </summary>
    interface AudioEncoder : IDisposable
    {
        //对线性采样数据（如声音）用特定的算法进行编码（如压缩）。
        byte[] Encode(byte[] data);

        bool IsDisposed { get; }
    }
}
