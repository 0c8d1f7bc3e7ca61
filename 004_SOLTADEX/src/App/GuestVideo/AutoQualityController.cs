/*
 * Adjusts a camera controller's quality level based on frame-drop reports. WatchMeeting stores the
 * controller and subscribes OnFrameDiscarded and OnMutedChanged. AttachMeeting only stores it, so
 * automatic changes begin only after WatchMeeting. Each usable report becomes a drop percentage.
 * ChangeQuality turns that into a bounded step, and ApplyQualityLevel clamps the result to 4..20
 * before writing it back.
 */
using System.Collections.Generic;
using SOLTADEX.Passive;

namespace App.GuestVideo
{
    class AutoQualityController
    {
        CameraController controller;
        bool muted;

        public void AttachMeeting(CameraController controller)
        {
            this.controller = controller;
        }

        public void WatchMeeting(CameraController controller)
        {
            this.controller = controller;
            this.controller.AddFrameDiscardedListener(new ESBasic.CbGeneric<int, int>(OnFrameDiscarded));
            this.controller.AddMutedChangedListener(new ESBasic.CbGeneric<string, bool>(OnMutedChanged));
        }

        private void OnMutedChanged(string id, bool value)
        {
            muted = value;
        }

        private void OnFrameDiscarded(int total, int discarded)
        {
            // Acts only while the muted flag is set, the controller outputs video and the total is
            // nonzero, which keeps the division below from dividing by zero.
            if (!muted || total == 0 || !controller.OutputVideo)
            {
                return;
            }

            int self = controller.IsSelfIncluded() ? 1 : 0;
            List<string> guests = controller.GetGuests();
            // With the next check, this passes only a guest list holding exactly one entry besides
            // the local one: 2 guests with self included pass, 2 guests without self return here,
            // and self alone returns below.
            if (guests.Count == 0 || guests.Count - self > 1)
            {
                return;
            }

            if (controller.IsSelfIncluded() && guests.Count == 1)
            {
                return;
            }

            // Integer division truncates, so 5 discarded of 200 gives 2 and lowers quality one
            // step. Percentages above the configured threshold raise it one step, and values in
            // between change nothing.
            int percent = discarded * 100 / total;
            if (percent <= 2)
            {
                ChangeQuality(-1);
                return;
            }

            if (percent <= AdvancedOptions.GetInstance().FdPercent4DEQ)
            {
                return;
            }

            ChangeQuality(1);
        }

        public bool GetMuted()
        {
            return muted;
        }

        public void SetMuted(bool value)
        {
            muted = value;
        }

        private void ChangeQuality(int step)
        {
            if (step == 0)
            {
                return;
            }

            if (step > 0)
            {
                if (step > 3)
                {
                    step = 3;
                }
                // At level 4 or below, upward steps are capped at 2 and downward steps are forced
                // to -1.
                if (controller.GetQualityLevel() <= 4 && step > 2)
                {
                    step = 2;
                }
                ApplyQualityLevel(controller.GetQualityLevel() + step);
                return;
            }

            if (step < -2)
            {
                step = -2;
            }
            if (controller.GetQualityLevel() <= 4)
            {
                step = -1;
            }
            // Level 5 with step -1 gives 4. Level 4 gives 3, which ApplyQualityLevel raises back
            // to 4.
            ApplyQualityLevel(controller.GetQualityLevel() + step);
        }

        private void ApplyQualityLevel(int level)
        {
            if (level > 20)
            {
                level = 20;
            }
            if (level < 4)
            {
                level = 4;
            }
            controller.SetQualityLevel(level);
        }
    }
}
