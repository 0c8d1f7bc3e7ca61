using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Video.FrameRate
{
    /// <summary>
    /// Lowers the capture frame rate while any source reports slow decoding and restores the
    /// default once all sources have cleared.
    /// </summary>
    class FrameRateController
    {
        protected SOLTADEX.Passive.Core.IVideoCapturer VideoCapturer;
        protected DateTime LastAdjustTime;
        protected int MinIntervalSeconds;
        protected int DefaultFrameRate;
        protected int CurrentFrameRate;
        private ESBasic.Collections.SortedArray<string> slowFeedbackSources;
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RecordSlowFeedback(string sourceId)
        {
            // Adjustments are rate-limited, so a burst of slow reports within MinIntervalSeconds
            // lowers the rate only once and does not record the extra sources.
            TimeSpan elapsed = DateTime.Now - LastAdjustTime;
            bool tooSoon = elapsed.TotalSeconds < MinIntervalSeconds;
            if (tooSoon)
            {
                return;
            }
            LastAdjustTime = DateTime.Now;
            slowFeedbackSources.Add(sourceId);
            // Each accepted report drops the rate by 5 and clamps at the configured minimum, e.g.
            // 15 goes to 10, then 5, then holds at a minimum of 8.
            CurrentFrameRate -= 5;
            bool belowMinimum = CurrentFrameRate < SOLTADEX.Passive.AdvancedOptions.GetInstance().MinFpsWhenDecodeSlowFeedback;
            if (belowMinimum)
            {
                CurrentFrameRate = SOLTADEX.Passive.AdvancedOptions.GetInstance().MinFpsWhenDecodeSlowFeedback;
            }
            // Read into a local so the null check and the call see the same capturer.
            SOLTADEX.Passive.Core.IVideoCapturer capturer = VideoCapturer;
            if (capturer != null)
            {
                capturer.ChangeFrameRate(CurrentFrameRate);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ClearSlowFeedback(string sourceId)
        {
            slowFeedbackSources.Remove(sourceId);
            // The default rate comes back only when the last recorded source clears, and the
            // lowered CurrentFrameRate itself is left unchanged.
            bool noneLeft = slowFeedbackSources.Count == 0;
            if (noneLeft)
            {
                SOLTADEX.Passive.Core.IVideoCapturer capturer = VideoCapturer;
                if (capturer != null)
                {
                    capturer.ChangeFrameRate(DefaultFrameRate);
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ResetFrameRate()
        {
            slowFeedbackSources.Clear();
            SOLTADEX.Passive.Core.IVideoCapturer capturer = VideoCapturer;
            if (capturer != null)
            {
                capturer.ChangeFrameRate(DefaultFrameRate);
            }
        }
    }
}
