using System;
using CPF;
using CPF.Drawing;
using CPF.Controls;
using SOLTADEX.Passive;
using SOLTADEX.Passive.RemoteDesktop;
using ESBasic;

namespace SOLTADEX.Cpf
{
    /// <summary>
    /// The panel inside DesktopPanel's scroll viewer that shows the remote screen and reports the
    /// viewer's mouse and keyboard input to the desktop connector.
    /// </summary>
    [CPF.Design.DesignerLoadStyle("res://SOLTADEX.Cpf/Resources/Stylesheet1.css")]
    public class DesktopInnerPanel : Control, IDesktopPanel
    {
        private ScrollViewer scrollViewer;
        private Bitmap image;
        private Rect src;
        private Rect dest;
        private System.Drawing.Point? cursorLocation;
        private bool autoScroll;
        private System.Drawing.Size autoScrollMinSize;
        private System.Drawing.Point autoScrollPosition;

        public event CbGeneric<bool, System.Drawing.Point> MouseDown;
        public event CbGeneric<bool, System.Drawing.Point> MouseUp;
        public event CbGeneric<System.Drawing.Point> MouseMove;
        public event CbGeneric<int, bool> PreviewKeyDown;
        public event CbGeneric<int> KeyDown;
        public event CbGeneric<int> KeyUp;
        public event CbGeneric<int> MouseWheel;
        public event CbGeneric Scroll;
        public event CbGeneric SizeChanged;

        /// <summary>
        /// Key codes are handed on as KeyCodeMap's codes, the ones the connector and the owner
        /// compare against (VK_MENU and the like).
        /// </summary>
        protected override void InitializeComponent()
        {
            base.MouseDown += (s, e) => this.MouseDown?.Invoke(e.LeftButton == CPF.Input.MouseButtonState.Pressed, ToPoint(e.Location));
            base.MouseMove += (s, e) => this.MouseMove?.Invoke(ToPoint(e.Location));
            base.KeyDown += (s, e) =>
            {
                int code = KeyCodeConverter.KeyCodeMap.GetCode(e.Key);
                this.PreviewKeyDown?.Invoke(code, e.Modifiers == CPF.Input.InputModifiers.Control);
                this.KeyDown?.Invoke(code);
            };
            this.DesiredSizeChanged += (s, e) => this.SizeChanged?.Invoke();
            this.Commands.Add(nameof(MouseUp), (s, e) =>
            {
                CPF.Input.MouseEventArgs m = (CPF.Input.MouseEventArgs)e;
                this.MouseUp?.Invoke(m is CPF.Input.MouseButtonEventArgs mb ? mb.MouseButton == CPF.Input.MouseButton.Left : m.LeftButton == CPF.Input.MouseButtonState.Released, ToPoint(m.Location));
            });
            this.Commands.Add(nameof(KeyUp), (s, e) => this.KeyUp?.Invoke(KeyCodeConverter.KeyCodeMap.GetCode(((CPF.Input.KeyEventArgs)e).Key)));
            this.Commands.Add(nameof(MouseWheel), (s, e) => this.MouseWheel?.Invoke((int)((CPF.Input.MouseWheelEventArgs)e).Delta.Y));
        }

        private static System.Drawing.Point ToPoint(Point p)
        {
            return new System.Drawing.Point((int)p.X, (int)p.Y);
        }

        /// <summary>
        /// The scroll viewer holds this panel: while AutoScroll is on (the original-size mode) the
        /// panel takes AutoScrollMinSize and the viewer scrolls it; otherwise it fills the viewer.
        /// </summary>
        public void BindScrollViewer(ScrollViewer viewer)
        {
            this.scrollViewer = viewer;
            this.Arrange();
        }

        private void Arrange()
        {
            if (this.scrollViewer == null)
                return;
            if (this.autoScroll)
            {
                this.Width = this.autoScrollMinSize.Width;
                this.Height = this.autoScrollMinSize.Height;
            }
            else
            {
                this.Size = SizeField.Fill;
            }
            this.Invalidate();
        }

        public void DrawImage(byte[] argb, System.Drawing.Size imgSize, System.Drawing.Rectangle panelRenderRect, VideoParameters para, System.Drawing.Point? cursorLocation)
        {
            Bitmap oldImg = this.image;
            this.image = PaintHelper.ConstructARGB32Bitmap(argb, imgSize.Width, imgSize.Height);
            this.src = new Rect(0, 0, imgSize.Width, imgSize.Height);
            this.SetImageRect(panelRenderRect);
            this.cursorLocation = cursorLocation;
            if (oldImg != null)
            {
                oldImg.Dispose();
            }
        }

        public void SetImageRect(System.Drawing.Rectangle imageRect)
        {
            this.dest = new Rect(imageRect.X, imageRect.Y, imageRect.Width, imageRect.Height);
            this.Invalidate();
        }

        public void ClearImage()
        {
            Bitmap oldImg = this.image;
            this.image = null;
            this.Invalidate();
            if (oldImg != null)
            {
                oldImg.Dispose();
            }
        }

        /// <summary>
        /// The owner's cursor, given in the remote screen's coordinates, is marked at the matching
        /// spot of the drawn image.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            Bitmap img = this.image;
            if (img == null)
                return;
            dc.DrawImage(img, this.dest, this.src);
            if (this.cursorLocation.HasValue && this.src.Width > 0 && this.src.Height > 0)
            {
                float x = this.dest.X + this.cursorLocation.Value.X * this.dest.Width / this.src.Width;
                float y = this.dest.Y + this.cursorLocation.Value.Y * this.dest.Height / this.src.Height;
                dc.FillEllipse(new SolidColorBrush(Color.Red), new Point(x, y), 3, 3);
            }
        }

        /// <summary>
        /// This panel draws through CPF rather than a native window, so there is no handle to
        /// return.
        /// </summary>
        public IntPtr GetWindowHandle()
        {
            return IntPtr.Zero;
        }

        public System.Drawing.Rectangle Translate4GpuRender(System.Drawing.Rectangle rectFromCurPanelOrigin)
        {
            return rectFromCurPanelOrigin;
        }

        public void PrepairRendering(bool useGpu)
        {
        }

        /// <summary>
        /// The scroll viewer moves the whole panel, so the panel's own origin stays where the
        /// connector last put it.
        /// </summary>
        public System.Drawing.Point AutoScrollPosition
        {
            get { return this.autoScrollPosition; }
            set { this.autoScrollPosition = value; }
        }

        System.Drawing.Size IPanel.Size
        {
            get { return new System.Drawing.Size((int)this.ActualSize.Width, (int)this.ActualSize.Height); }
            set
            {
                this.Width = value.Width;
                this.Height = value.Height;
            }
        }

        public bool AutoScroll
        {
            get { return this.autoScroll; }
            set
            {
                this.autoScroll = value;
                this.Arrange();
            }
        }

        public System.Drawing.Size AutoScrollMinSize
        {
            get { return this.autoScrollMinSize; }
            set
            {
                this.autoScrollMinSize = value;
                this.Arrange();
            }
        }

        public void ActionOnUI(CbGeneric action)
        {
            UiSafeInvoker.ActionOnUI(action);
        }
    }
}
