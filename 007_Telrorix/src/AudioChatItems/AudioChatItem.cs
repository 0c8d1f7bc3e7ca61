/*
 * Draws a voice message bubble: a speaker icon made of one filled arc and up to two wave arcs,
 * with the clip length in seconds beside it, and a width that grows with that length. While the
 * animation runs, a System.Threading.Timer steps a phase counter every 300 ms. Each tick asks the
 * host to redraw, and Render hides wave arcs according to that counter, so the waves pulse.
 * StartAnimation and StopAnimation arm and disarm the timer through the ifTimerWorking flag, and
 * Dispose releases it.
 */
using System;
using Telrorix.ChatRendering;
using System.Drawing;
using System.Threading;
using ESBasic;

namespace AudioChatItems
{
    /// <summary>
    /// 语音消息显示项
    /// </summary>
    internal class AudioChatItem : BaseChatItem
    {
        /// <summary>
        /// Inset in pixels from the bubble edge: the vertical padding above the label, and the
        /// distance of the icon's anchor point from the speaker-side edge.
        /// </summary>
        int messageMaxTop;
        string timeStr;
        /// <summary>
        /// Clip length in seconds, used for the bubble width; timeStr holds the same value as the
        /// label, so 15 becomes 15".
        /// </summary>
        int perTime;

        System.Threading.Timer timer;
        Size timeStrSize;
        /// <summary>
        /// Animation phase: at 0 both wave arcs are shown, at 1 only the inner one, and at 2
        /// neither.
        /// </summary>
        int time;
        bool isIncreasing;
        object payload;
        bool ifTimerWorking;

        public object GetPayload()
        {
            // Returns the object passed to the constructor; this class never reads or changes it.
            return this.payload;
        }

        public AudioChatItem(IRender render, IRenderDataProvider dataProvider, int surfaceWidth, string messageID, string speakerID, bool isMe, bool showSpeakerName, int seconds, object payload)
            : base(render, dataProvider, surfaceWidth, messageID, speakerID, isMe, showSpeakerName)
        {
            this.perTime = seconds;
            this.timeStr = seconds + "\"";
            this.messageMaxTop = 8;
            this.payload = payload;
            // Created dormant, with due time and period of -1 (Timeout.Infinite); StartAnimation
            // arms it.
            this.timer = new Timer(this.OnTimer, null, -1, -1);
        }

        public override Telrorix.ChatRendering.ChatMessageType ChatMessageType
        {
            get
            {
                return Telrorix.ChatRendering.ChatMessageType.AudioMessage;
            }
        }

        protected override System.Drawing.Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            this.timeStrSize = this.basicRender.ComputeStringRenderSize(this.timeStr, RenderSettings.TextFontSizeBase);
            // Width grows linearly with the length: a 60 px base plus 140 px per minute, so 15 s
            // gives 60 + 35 = 95 and 60 s gives 200. Height is the label height plus 8 px above
            // and below and 2 px extra.
            int w = 60 + (int)(140 * this.perTime * 1f / 60f);
            return new Size(w, timeStrSize.Height + 2 * this.messageMaxTop + 2);
        }

        public override void Render(ISysRender g, int yOffset)
        {
            Color bkgrndBrush;
            Rectangle fillRect;
            Point triStart;
            int dir;
            Point strLoc;

            base.Render(g, yOffset);

            bkgrndBrush = RenderSettings.GetTextBackColor(this.IsMe);
            //Draw triangle
            g.FillTriangle(bkgrndBrush,
                new Point(this.Triangle[0].X, this.Triangle[0].Y + yOffset),
                new Point(this.Triangle[1].X, this.Triangle[1].Y + yOffset),
                new Point(this.Triangle[2].X, this.Triangle[2].Y + yOffset));

            fillRect = new Rectangle(this.MainBody.X, this.MainBody.Y + yOffset, this.MainBody.Width, this.MainBody.Height);
            this.FillRectangle(g, bkgrndBrush, fillRect, RenderSettings.BorderWidth);

            if (IsMe)
            {
                // The icon anchor sits 8 px in from the outer edge on the speaker's side, at the
                // bubble's vertical center; the label and all arcs are placed relative to it.
                triStart = new Point(fillRect.Right - this.messageMaxTop, fillRect.Y + fillRect.Height / 2);
            }
            else
            {
                triStart = new Point(fillRect.Left + this.messageMaxTop, fillRect.Y + fillRect.Height / 2);
            }
            Color lightArcColor = RenderSettings.GetTextFontColor(this.IsMe);

            //Draw String
            if (IsMe)
            {
                // The label goes on the inner side of the icon. For own messages it ends 24 px
                // left of the anchor (20 px for the arcs plus a 4 px gap); otherwise it starts 24
                // px to the anchor's right.
                strLoc = new Point(triStart.X - 20 - this.timeStrSize.Width - 4, fillRect.Y + this.messageMaxTop);
            }
            else
            {
                strLoc = new Point(triStart.X + 20 + 4, fillRect.Y + this.messageMaxTop);
            }
            g.DrawString(lightArcColor, strLoc, this.timeStr, RenderSettings.TextFontSizeBase, 0, null);

            int arcGap = 6;
            bool clockwise = !this.IsMe;
            // dir flips the horizontal offsets so the waves open away from the edge: with IsMe
            // they step left, otherwise right, and clockwise mirrors their curvature to match.
            dir = this.IsMe ? 1 : -1;
            Point arcStart = new Point(triStart.X - 4 * dir, triStart.Y - 3);
            Point arcEnd = new Point(triStart.X - 4 * dir, triStart.Y + 3);
            g.FillArc(lightArcColor, 6, new Point(triStart.X, triStart.Y), arcStart, arcEnd, clockwise);

            if (this.time <= 1)
            {
                // Middle wave, about 9 px from the anchor (4 + 6 - 1); it is hidden only when time
                // is 2.
                g.DrawArc(lightArcColor, 12,
                    new Point(arcStart.X - arcGap * dir + dir, triStart.Y - 5),
                    new Point(arcStart.X - arcGap * dir + dir, triStart.Y + 5),
                    clockwise);
            }

            if (this.time == 0)
            {
                // Outer wave, 16 px from the anchor; it is shown only at time 0, which is also the
                // resting state after StopAnimation.
                g.DrawArc(lightArcColor, 18,
                    new Point(arcStart.X - arcGap * 2 * dir, triStart.Y - 8),
                    new Point(arcStart.X - arcGap * 2 * dir, triStart.Y + 8),
                    clockwise);
            }
        }

        public bool IsAnimationRunning()
        {
            return this.ifTimerWorking;
        }

        public void StartAnimation()
        {
            //如果定时器已经启动，则直接返回
            if (this.ifTimerWorking)
            {
                return;
            }

            // The flag is set before the timer is armed; the first tick then fires immediately and
            // repeats every 300 ms.
            this.ifTimerWorking = true;

            //启动定时器
            this.timer.Change(0, 300);
        }

        public void StopAnimation()
        {
            if (!this.ifTimerWorking)
            {
                return;
            }

            this.ifTimerWorking = false;
            this.timer.Change(-1, -1);

            // Resetting the phase to 0 makes the stopped icon show all waves, and the redraw
            // request makes that visible even though no further tick follows.
            this.time = 0;
            this.SpringNeedRedraw();
        }

        /// <summary>
        /// Runs on a thread pool thread each period. Direction flips at the ends, so starting from
        /// 0 the phase goes 1, 2, 1, 0, 1, and so on, and each step requests a redraw.
        /// </summary>
        private void OnTimer(object state)
        {
            if (this.time == 0)
            {
                this.isIncreasing = true;
            }
            else if (this.time == 2)
            {
                this.isIncreasing = false;
            }

            if (this.isIncreasing)
            {
                this.time++;
            }
            else
            {
                this.time--;
            }

            this.SpringNeedRedraw();
        }

        public override void Dispose()
        {
            //停止定时器
            this.timer.Dispose();
        }
    }
}
