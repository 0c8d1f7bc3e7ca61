using System;

namespace Capture
{
    /// <summary>
    /// 此类实现一个不进行处理的对象。
    /// </summary>
    internal class NullBufferWriter : ICaptureSource, IDisposable
    {
        /// <summary>
        /// 它实际上什么都不做。
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
        }

        /// <summary>
        /// 它实际上什么都不做。
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Write(byte[] data)
        {
        }
    }
}
