using System;
using CPF;
using CPF.Controls;
using CPF.Drawing;
using Telrorix.ChatRendering;

namespace GALREDEX.ClientLinux.Controls.ChatBox
{
    /// <summary>
    /// The surface the chat renderer draws on: it hands its mouse and size events to the renderer,
    /// draws it when asked, and keeps the newest message in view.
    /// </summary>
    public class ChatBox : Control, IChatControl
    {
        private IChatRender chatRender;
        private int totalHeight;
        private int scrollOffset;

        public event Action<bool> VisiableChanged;
        public event Action<System.Drawing.Point> WhenMouseMove;
        public event Action<System.Drawing.Point> WhenMouseLeave;
        public event Action<bool, System.Drawing.Point> WhenMouseDown;
        public event Action<bool, System.Drawing.Point> WhenMouseUp;
        public event Action<System.Drawing.Size> RenderSurfaceSizeChanged;
        public event Action<int> RenderSurfaceYScrollChanged;

        public ChatBox()
        {
            this.MouseMove += (s, e) => this.WhenMouseMove?.Invoke(ToPoint(e.Location));
            this.MouseLeave += (s, e) => this.WhenMouseLeave?.Invoke(ToPoint(e.Location));
            this.MouseDown += (s, e) => this.WhenMouseDown?.Invoke(e.LeftButton == CPF.Input.MouseButtonState.Pressed, ToPoint(e.Location));
            this.DesiredSizeChanged += (s, e) => this.RenderSurfaceSizeChanged?.Invoke(this.RenderSize);
        }

        public System.Drawing.Size RenderSize
        {
            get { return new System.Drawing.Size((int)this.ActualSize.Width, (int)this.ActualSize.Height); }
        }

        /// <summary>
        /// The total height of the messages, as the renderer last set it.
        /// </summary>
        public int RenderTotalHeight
        {
            get { return this.totalHeight; }
        }

        public void SetChatRender(IChatRender render)
        {
            this.chatRender = render;
        }

        public void InvalidateSurface()
        {
            this.Invalidate();
        }

        /// <summary>
        /// Scrolls so that the bottom of the last message is in view.
        /// </summary>
        public void SetRenderTotalHeight(int height)
        {
            this.totalHeight = height;
            int offset = Math.Max(0, height - this.RenderSize.Height);
            if (offset != this.scrollOffset)
            {
                this.scrollOffset = offset;
                this.RenderSurfaceYScrollChanged?.Invoke(offset);
            }
            this.Invalidate();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            this.chatRender?.Render(dc);
        }

        private static System.Drawing.Point ToPoint(Point p)
        {
            return new System.Drawing.Point((int)p.X, (int)p.Y);
        }
    }
}
