/*
 * Acts as an IFrameSource that never captures: Start, Stop, Pause and Resume do nothing, and
 * nothing in the class raises its events or invokes the stored frame handlers. The only logic is
 * handler registration. It uses a lock-free compare-and-swap loop, so concurrent AddFrameHandler
 * and RemoveFrameHandler calls do not overwrite each other's changes.
 */
using System;
using System.Drawing;
using System.Threading;
using SOLTADEX.Passive.Core;

namespace App.VideoCapture
{
    /// <summary>
    /// Capture source that never produces frames. Most getters return fixed values (false, 0, a 0×0
    /// size, null), and only the flag passed to SetEnabled is kept.
    /// </summary>
    class NullVideoCapturer : global::VideoCapture.IFrameSource, IDisposable
    {
        /// <summary>
        /// Backs IsEnabled and SetEnabled only; GetIsCapturing ignores it and returns false.
        /// </summary>
        bool capturing;
        /// <summary>
        /// Multicast delegate of registered handlers, replaced only as a whole through
        /// Interlocked.CompareExchange.
        /// </summary>
        ESBasic.CbGeneric<global::VideoCapture.IFrameSource, byte[]> frameCaptured;

        public event ESBasic.CbGeneric<int, int> FrameDiscarded;

        public void AddFrameHandler(ESBasic.CbGeneric<global::VideoCapture.IFrameSource, byte[]> listener)
        {
            ESBasic.CbGeneric<global::VideoCapture.IFrameSource, byte[]> current = frameCaptured;
            ESBasic.CbGeneric<global::VideoCapture.IFrameSource, byte[]> prior;
            do
            {
                prior = current;
                ESBasic.CbGeneric<global::VideoCapture.IFrameSource, byte[]> combined = (ESBasic.CbGeneric<global::VideoCapture.IFrameSource, byte[]>)Delegate.Combine(prior, listener);
                // CompareExchange stores combined only if the field still equals prior, and it
                // returns the value it found. If another thread swapped in a different delegate
                // meanwhile, the loop repeats the combine on that newer value. Combining with a
                // null prior yields the listener itself.
                current = Interlocked.CompareExchange(ref frameCaptured, combined, prior);
            } while (current != prior);
        }

        public void RemoveFrameHandler(ESBasic.CbGeneric<global::VideoCapture.IFrameSource, byte[]> listener)
        {
            ESBasic.CbGeneric<global::VideoCapture.IFrameSource, byte[]> current = frameCaptured;
            ESBasic.CbGeneric<global::VideoCapture.IFrameSource, byte[]> prior;
            do
            {
                prior = current;
                // Delegate.Remove drops the last occurrence of listener. If the listener is not
                // registered, the result equals prior and the field keeps its value. Removing the
                // only handler leaves null.
                ESBasic.CbGeneric<global::VideoCapture.IFrameSource, byte[]> remaining = (ESBasic.CbGeneric<global::VideoCapture.IFrameSource, byte[]>)Delegate.Remove(prior, listener);
                current = Interlocked.CompareExchange(ref frameCaptured, remaining, prior);
            } while (current != prior);
        }

        public event ESBasic.CbGeneric<global::VideoCapture.IFrameSource, byte[], bool, DateTime> VideoCaptured;
        public event ESBasic.CbGeneric<global::VideoCapture.IFrameSource, Exception> VideoError;
        public event ESBasic.CbGeneric<global::VideoCapture.IFrameSource, Size> VideoSizeChanged;

        /// <summary>
        /// Has no setter or initializer, so it always reads false.
        /// </summary>
        public bool IsCapturing { get; }
        public bool GetIsCapturing() { return false; }
        public void Start() { }
        public bool IsEnabled() { return capturing; }
        public void SetEnabled(bool value) { capturing = value; }
        public int GetFrameRate() { return 0; }
        public void SetFrameRate(int frameRate) { }
        public void Resume() { }
        public void Stop() { }
        /// <summary>
        /// Never assigned, so it keeps the default 0×0 Size, matching GetVideoSize.
        /// </summary>
        public Size VideoSizeRevised { get; }
        public Size GetVideoSize() { return new Size(0, 0); }
        public void Pause() { }
        public IVideoCapturer GetCapturer() { return null; }
        public void SetCapturer(IVideoCapturer capturer) { }
        public void Dispose() { }
    }
}
