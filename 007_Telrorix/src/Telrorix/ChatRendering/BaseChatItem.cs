/*
 * Lays out and draws one message in a chat view. From the surface width and whether the message is
 * the user's own, it places the avatar, the speaker name, the bubble's tail triangle and the
 * content area, all in item-local coordinates with the item's top at zero. Derived items report
 * their content size by overriding ReComputeMainBodyOnRenderSurfaceSizeChanged and react through
 * OnMainBodyChanged. Initialize must run before hit tests or RenderHeight give real values, and
 * ChangeSurfaceRenderWidth repeats the layout on resize. Drawing and hit tests take startY, the
 * item's vertical offset on the surface.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using ChatItemControls;

namespace Telrorix.ChatRendering
{
    /// <summary>
    /// 表示消息类聊天项基础类。
    /// </summary>
    public class BaseChatItem : IChatItem, IDisposable
    {

        /// <summary>
        /// Stays false through the first ReLayout inside Initialize, so OnMainBodyChanged sees
        /// false on that first layout and true on later relayouts from ChangeSurfaceRenderWidth.
        /// </summary>
        private bool hasInitialized = false;

        /// <summary>
        /// Only stores the arguments; no layout runs here, so MainBody and the avatar rectangle
        /// stay empty until Initialize is called.
        /// </summary>
        public BaseChatItem(IRender render, IRenderDataProvider dataProvider, int surfaceRenderWidth, string messageID, string speakerID, bool isMe, bool showSpeakerName)
        {
            this.basicRender = render;
            this.renderDataProvider = dataProvider;
            this.surfaceRenderWidth = surfaceRenderWidth;
            this.messageID = messageID;
            this.speakerID = speakerID;
            this.isMe = isMe;
            this.showSpeakerName = showSpeakerName;
        }

        protected IRender basicRender;

        protected IRenderDataProvider renderDataProvider;

        /// <summary>
        /// 获取每条聊天消息项的渲染区域。
        /// </summary>
        protected Rectangle MainBody { get; private set; }

        /// <summary>
        /// 获取聊天项的消息类型
        /// </summary>
        public virtual ChatMessageType ChatMessageType
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return ChatMessageType.None; }
        }

        /// <summary>
        /// 获取一条消息项与下个消息项之间间隔的高度。
        /// </summary>
        public virtual int NextItemSpaceLength
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get => RenderSettings.ReferencedTextPadding;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public bool MessageMainBodyContains(int startY, Point pt)
        {
            // Converts the surface point to item coordinates by subtracting the item's offset; a
            // click at Y 250 on an item starting at 200 is tested at Y 50.
            Point p = new Point(pt.X, pt.Y - startY);
            return MainBody.Contains(p);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public bool HeadImageContains(int startY, Point pt)
        {
            Point p = new Point(pt.X, pt.Y-startY);
            return headImageRectangle.Contains(p);
        }

        public event Action<IChatItem> NeedRedraw;

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected void SpringNeedRedraw()
        {
            // Passes this item to the handlers so the listener knows which item to repaint; with
            // no handler attached nothing happens.
            if (this.NeedRedraw != null)
            {
                this.NeedRedraw(this);
            }
        }

        public Point ContentBackgroundPosition
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return this.contentBackgroundPosition; }
        }

        public int RenderHeight
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get
            {
                // The item's height is the bottom edge of the content area, so it includes the
                // 20-pixel top offset used when the speaker name is shown.
                return this.MainBody.Y+this.MainBody.Height;
            }
        }

        public string MessageID
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get
            {
                return this.messageID;
            }
        }

        public int MainBodyMaxWidth
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get
            {
                return this.mainBodyMaxWidth;
            }
        }

        public bool IsMe
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get
            {
                return this.isMe;
            }
        }

        public Point[] Triangle
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get
            {
                return this.triangle;
            }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            this.ReLayout();
            hasInitialized = true;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public virtual void Reset()
        {
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected virtual Size ReComputeMainBodyOnRenderSurfaceSizeChanged()
        {
            // Derived items override this to measure their content; the size returned becomes
            // MainBody's size, and the base falls back to 100 by 100.
            return new Size(100, 100);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected virtual void OnMainBodyChanged(bool initialized)
        {
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private void ReLayout()
        {
            // Gap in pixels between the avatar and the content, also used twice as slack in the
            // maximum width.
            int deviation = 12;
            // A zero or negative width falls back to 400, so the maximum content width is never
            // derived from a non-positive surface.
            if (this.surfaceRenderWidth <= 0)
            {
                this.surfaceRenderWidth = 400;
            }
            // Reserves room for both avatars, both spacings and the 12-pixel gap on each side; a
            // 400-pixel surface leaves 400 minus the two spacings, minus twice the avatar width,
            // minus 24.
            this.mainBodyMaxWidth = this.surfaceRenderWidth - RenderSettings.TextLineSpacing - RenderSettings.ReferencedTextLineSpacing - RenderSettings.AvatarSize.Width * 2 - deviation * 2;
            if (IsMe)
            {
                // The user's own avatar sits flush against the right edge, inset by the referenced
                // spacing.
                this.headImagePosition = new Point(surfaceRenderWidth - RenderSettings.ReferencedTextLineSpacing - RenderSettings.AvatarSize.Width, 0);
                this.triangle = new Point[]
                {
                        new Point(this.headImagePosition.X - 6, 18),
                        new Point(this.headImagePosition.X - 13, 12),
                        new Point(this.headImagePosition.X - 13, 24),
                };
                // The content region starts maxWidth plus 12 pixels left of the avatar, so it ends
                // 12 pixels before the avatar.
                this.contentBackgroundPosition = new Point(this.headImagePosition.X - this.mainBodyMaxWidth - deviation, 0);
            }
            else if (this.showSpeakerName)
            {
                // The avatar moves down 16 and the content down 20, which leaves the top row free
                // for the speaker name drawn at Y 0.
                this.headImagePosition = new Point(RenderSettings.TextLineSpacing, 16);
                this.speakerNamePosition = new Point(RenderSettings.TextLineSpacing + RenderSettings.AvatarSize.Width + deviation, 0);
                int x1 = this.headImagePosition.X + RenderSettings.AvatarSize.Width + deviation;
                this.contentBackgroundPosition = new Point(x1, 20);
                // These are the same tail points as the no-name branch, shifted down 16 to follow
                // the lowered content: the tip is 8 pixels left of the content edge and the base
                // spans 12 pixels.
                this.triangle = new Point[]
                {
                        new Point(x1-8, 34),
                        new Point(x1+1, 28),
                        new Point(x1+1, 40),
                };
            }
            else
            {
                this.headImagePosition = new Point(RenderSettings.TextLineSpacing, 0);
                int x2 = this.headImagePosition.X + RenderSettings.AvatarSize.Width + deviation;
                this.contentBackgroundPosition = new Point(x2, 0);
                var fileChatItem = this as FileChatItem;
                if (fileChatItem != null)
                {
                    // File items start their content at half the maximum width minus 12 instead of
                    // beside the avatar, while the tail stays at x2.
                    this.contentBackgroundPosition = new Point(this.mainBodyMaxWidth / 2 - deviation, 0);
                }
                this.triangle = new Point[]
                {
                        new Point(x2-8, 18),
                        new Point(x2+1, 12),
                        new Point(x2+1, 24),
                };
            }


            // Kept for HeadImageContains; it only changes when ReLayout runs.
            this.headImageRectangle = new Rectangle(this.headImagePosition, RenderSettings.AvatarSize);

            var p = this.ContentBackgroundPosition;
            var sizeOfMainBody = this.ReComputeMainBodyOnRenderSurfaceSizeChanged();
            if (IsMe)
            {
                // Right-aligns own messages against the avatar: with a maximum width of 300 and a
                // measured width of 120, the body shifts 180 pixels right.
                p = new Point(p.X + this.MainBodyMaxWidth - sizeOfMainBody.Width, p.Y);
            }
            this.MainBody = new Rectangle(p, sizeOfMainBody);
            // Runs after MainBody is set, so derived items can lay out their parts inside the
            // final rectangle.
            this.OnMainBodyChanged(hasInitialized);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public virtual void Render(ISysRender sysRender, int startY)
        {
            var p = new System.Drawing.Point(this.speakerNamePosition.X, this.speakerNamePosition.Y + startY);

            // The name is drawn only for other people's messages when showSpeakerName is set,
            // which matches the layout branch that reserved space for it.
            bool drawSpeakerName = !this.isMe && this.showSpeakerName;
            if (drawSpeakerName)
            {
                sysRender.DrawString(RenderSettings.TextBorderColor, p, renderDataProvider.GetSpeakerDisplayName(this.speakerID), 12, 0, null);
            }

            var dest = new Rectangle(this.headImagePosition.X, this.headImagePosition.Y + startY, RenderSettings.AvatarSize.Width, RenderSettings.AvatarSize.Height);
            sysRender.DrawImage(renderDataProvider.GetUserHeadImage(this.speakerID),
               dest);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected void DrawImageOfSendFailed(ISysRender sysRender, int startY)
        {
            var imgSource = renderDataProvider.GetImageOfSendFailed();
            if (imgSource == null) return;

            // Places a square marker 2 pixels outside the body, on its left for own messages and
            // on its right otherwise; its side length is ReferencedTextMargin.
            int x = IsMe ? this.MainBody.X - RenderSettings.ReferencedTextMargin - 2 : this.MainBody.X + this.MainBody.Width + 2;
            Rectangle dest = new Rectangle(x, this.MainBody.Y + startY, RenderSettings.ReferencedTextMargin, RenderSettings.ReferencedTextMargin);
            sysRender.DrawImage(imgSource, dest);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected void FillRectangle(ISysRender sysRender, Color backgroundBrush, Rectangle rect, int radiusLen)
        {
            // A zero or negative radius falls back to a plain filled rectangle.
            if (radiusLen <= 0)
            {
                sysRender.FillRectangle(backgroundBrush, rect);
                return;
            }
            else
            {
                // The radius is clamped to half the shorter side; a 100 by 30 rectangle with
                // radius 20 uses 15.
                radiusLen = Math.Min(radiusLen, Math.Min(rect.Width, rect.Height) / 2);
            }

            var x = rect.X;
            var y = rect.Y;

            var d1 = radiusLen;
            var d2 = d1 * 2;

            // The rounded shape is built from a full-width middle band without the top and bottom
            // d1 rows, plus top and bottom strips inset by d1 on each side; the strips are d1 + 1
            // tall so they overlap the band with no gap. In the 100 by 30, radius 15 case the band
            // is 0 tall and each strip is 70 by 16.
            Rectangle rect2 = new Rectangle(new Point(x, y + d1), new Size(rect.Width, rect.Height - d2));
            sysRender.FillRectangle(backgroundBrush, rect2);

            Rectangle rect3 = new Rectangle(new Point(x + d1, y), new Size(rect.Width - d2, d1 + 1));
            sysRender.FillRectangle(backgroundBrush, rect3);

            Rectangle rect4 = new Rectangle(new Point(x + d1, y + rect.Height - d1 - 1), new Size(rect.Width - d2, d1 + 1));
            sysRender.FillRectangle(backgroundBrush, rect4);

            // Four ellipses placed d1 inside each corner round off the corners that the strips
            // leave empty.
            sysRender.FillEllipse(backgroundBrush, new Point(x + d1, y + d1), d1, d1);
            sysRender.FillEllipse(backgroundBrush, new Point(x + d1, y + rect.Height - d1), d1, d1);
            sysRender.FillEllipse(backgroundBrush, new Point(x + rect.Width - d1, y + d1), d1, d1);
            sysRender.FillEllipse(backgroundBrush, new Point(x + rect.Width - d1, y + rect.Height - d1), d1, d1);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        protected void DrawImage(ISysRender sysRender, object imgSource, Rectangle rectangle)
        {
            sysRender.DrawImage(imgSource, rectangle);
        }

        public string SpeakerID
        {
            [MethodImplAttribute(MethodImplOptions.NoInlining)]
            get { return this.speakerID; }
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public void ChangeSurfaceRenderWidth(int width)
        {
            // Callers resize through this method so the layout and MainBody follow the new width
            // at once.
            this.surfaceRenderWidth = width;
            this.ReLayout();
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public virtual bool OnMouseDown(bool leftButton, int startY, Point p)
        {
            return false;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public virtual void OnMouseUp(bool leftButton)
        {
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public virtual void OnMouseLeave()
        {
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public virtual void OnMouseMove(int startY, Point p)
        {
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public virtual void Dispose()
        {
        }
        private string messageID;
        private string speakerID;
        private bool isMe;
        private bool showSpeakerName;
        /// <summary>
        /// Positions set by ReLayout in item coordinates; Render adds startY to them when drawing.
        /// </summary>
        private Point headImagePosition;
        private Point speakerNamePosition;
        private Point contentBackgroundPosition;
        private int mainBodyMaxWidth;
        private int surfaceRenderWidth;
        private Point[] triangle;
        private Rectangle headImageRectangle;
    }
}
