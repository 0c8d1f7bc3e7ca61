/*
 * Implements the video encoder and decoder interfaces as pass-throughs: encoding wraps the
 * caller's buffer unchanged in an EncodedResult, and decoding returns the same array it was given.
 * Neither type opens native or GPU resources, so Dispose and Close only set an IsDisposed flag,
 * and the render and window hooks do nothing. No method checks the disposed flag, so calls work in
 * any order, even after teardown.
 */
namespace SOLTADEX.Passive.Core
{
    using System;
    using System.Diagnostics;
    using ESBasic;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Encoder whose output is its input, so both entry points accept any pixel layout because the
    /// bytes are never inspected.
    /// </summary>
    public class EmptyVideoEncoder : IVideoEncoder, IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isDisposed;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int quantCoef;

        public event CbGeneric<EncodedResult> FrameEncoded;

        public bool IsDisposed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 
                this.isDisposed;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => 
                this.isDisposed = value;
        }

        public int QuantCoef
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 
                this.quantCoef;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => 
                this.quantCoef = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EncodedResult Encode(byte[] imageBuff, bool forceIFrame)
        {
            // forceIFrame is ignored, so every call builds its result the same way, passing true
            // as the second argument.
            return new EncodedResult(imageBuff, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EncodedResult EncodeYuv420p(byte[] yuv, bool forceIFrame)
        {
            return new EncodedResult(yuv, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Only the flag changes, and Encode keeps working after Dispose.
            this.IsDisposed = true;
        }
    }
    public class EmptyVideoDecoder : IVideoDecoder
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isDisposed;

        public event CbGeneric<byte[]> FrameDecoded;

        public bool IsDisposed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 
                this.isDisposed;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => 
                this.isDisposed = value;
        }

        /// <summary>
        /// Both GPU properties stay false regardless of any render region or window handle passed
        /// in below.
        /// </summary>
        public bool GpuRendering
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 
                false;
        }

        public bool GpuDecode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => 
                false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ChangeRenderRegion(int x, int y, int w, int h)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] Decode(byte[] dataBuffer, bool copyDataFromGPU)
        {
            // Returns the same array reference, so the caller's buffer and the result share
            // storage. copyDataFromGPU is ignored, and a null buffer comes back as null.
            return dataBuffer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            // Close is this type's teardown. It only sets the flag, so repeated calls are
            // harmless.
            this.IsDisposed = true;
        }

        /// <summary>
        /// The handle is discarded because this decoder has no hardware surface to attach it to.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ChangeDxva2HWND(IntPtr hwnd)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RenderOnUIRefreshed()
        {
        }
    }
}
