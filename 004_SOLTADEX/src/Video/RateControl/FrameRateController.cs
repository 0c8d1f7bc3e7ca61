using System;
using System.Collections.Generic;
using ESBasic.Collections;
using SOLTADEX.Passive.Core;
using SOLTADEX.Passive;
using System.Runtime.CompilerServices;

namespace Video.RateControl
{
    /// <summary>
    /// 帧率控制器，收到解码缓慢的反馈时降低视频采集帧率。
    /// </summary>
    internal class FrameRateController
    {
        protected IVideoCapturer Capturer;
        protected DateTime LastCheck;
        protected int SlowFeedbackWindow;       //两次降低帧率之间的最小间隔（秒）。
        protected int TargetFrameRate;       //正常帧率
        protected int CurrentFrameRate;       //当前帧率

        private SortedArray<string> pendingPeers;

        protected FrameRateController()
        {
            this.pendingPeers = new SortedArray<string>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void AdjustFrameRate(string remoteIP)
        {
            // Feedback within SlowFeedbackWindow seconds of the last accepted report is dropped,
            // and that peer is not added to pendingPeers.
            TimeSpan ts = DateTime.Now - this.LastCheck;
            bool bCondition = ts.TotalSeconds < this.SlowFeedbackWindow;
            if (bCondition == true)
            {
                return;
            }

            this.LastCheck = DateTime.Now;
            this.pendingPeers.Add(remoteIP);
            // Each accepted report lowers the rate by 5 and clamps it at
            // MinFpsWhenDecodeSlowFeedback. With a minimum of 10: 25 goes to 20, then 15, then 10,
            // and stays at 10.
            this.CurrentFrameRate -= 5;

            bool bCondition2 = this.CurrentFrameRate < AdvancedOptions.GetInstance().MinFpsWhenDecodeSlowFeedback;
            if (bCondition2 == true)
            {
                this.CurrentFrameRate = AdvancedOptions.GetInstance().MinFpsWhenDecodeSlowFeedback;
            }

            // With no capturer, the rate is still tracked but not applied.
            IVideoCapturer ivc = this.Capturer;
            if (ivc != null)
            {
                ivc.ChangeFrameRate(this.CurrentFrameRate);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void RemovePending(string remoteIP)
        {
            // TargetFrameRate is restored only when the last pending peer is removed.
            this.pendingPeers.Remove(remoteIP);
            bool bCondition10 = this.pendingPeers.Count == 0;
            if (bCondition10 == false)
            {
                return;
            }

            IVideoCapturer ivc = this.Capturer;
            if (ivc != null)
            {
                ivc.ChangeFrameRate(this.TargetFrameRate);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ResetPending()
        {
            // Drops every pending peer and restores TargetFrameRate at once.
            this.pendingPeers.Clear();
            IVideoCapturer ivc = this.Capturer;
            if (ivc == null)
            { return; }
            ivc.ChangeFrameRate(this.TargetFrameRate);
        }
    }
}
