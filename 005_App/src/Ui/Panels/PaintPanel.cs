/*
 * Turns a CPF control into the drawing surface the canvas code uses through IPaintPanel and
 * IPanel. The constructor routes CPF mouse, wheel and key events to handlers that convert points
 * to System.Drawing points and keys to ints, then raise the panel's own events. On each render it
 * builds a transform from the Matrix property's scale multiplied by the context's existing scale,
 * points a shared render adapter at the drawing context and raises Paint with it. Matrix must be
 * set before the first render, because OnRender reads Matrix.Scale.
 */
using SOLTADEX.Cpf;
using CPF;
using CPF.Design;
using CPF.Drawing;
using CPF.Controls;
using SOLTADEX.Paint;
using SOLTADEX.Passive;
using ESBasic;

namespace Ui.Panels
{
    //不要删除特性
    [DesignerLoadStyle("res://SOLTADEX.Cpf/Resources/Stylesheet1.css")]
    internal class PaintPanel : Control, IPaintPanel, IPanel
    {
        /// <summary>
        /// Set by HandleKeyDown and cleared by HandleKeyUp on any key release, not only Ctrl;
        /// IsCtrlDown reports it.
        /// </summary>
        internal bool ctrlDown = false;
        /// <summary>
        /// One adapter is reused for every frame; OnRender rebinds it to the current DrawingContext
        /// before raising Paint.
        /// </summary>
        CanvasRendering.SysRenderAdapter renderAdapter = new CanvasRendering.SysRenderAdapter();

        /// <summary>
        /// The bool is true only when the left button reads Pressed, so a right-button press
        /// reports false.
        /// </summary>
        public event CbGeneric<bool, System.Drawing.Point> MouseDown;
        public event CbGeneric<bool, System.Drawing.Point> MouseUp;
        public event CbGeneric<System.Drawing.Point> MouseMove;
        /// <summary>
        /// Receives the code mapped through KeyCodeConverter, while KeyDown and KeyUp receive the
        /// raw CPF Key value cast to int, so the two codes need not match.
        /// </summary>
        public event CbGeneric<int, bool> PreviewKeyDown;
        public event CbGeneric<int> KeyDown;
        public event CbGeneric<int> KeyUp;
        public event CbGeneric<int> MouseWheel;
        public event CbGeneric Scroll;
        public event CbGeneric SizeChanged;
        public event CbGeneric<System.Drawing.Point, bool> MouseMove2;
        public event CbGeneric<ISysRender> Paint;

        CbGeneric loaded;

        /// <summary>
        /// The panel's mouse, wheel and key input reaches the canvas through the handlers below.
        /// </summary>
        public PaintPanel()
        {
            base.MouseDown += OnMouseDown;
            base.MouseUp += OnMouseUp;
            base.MouseMove += OnMouseMove;
            base.MouseWheel += OnMouseWheel;
            base.KeyDown += HandleKeyDown;
            base.KeyUp += HandleKeyUp;
        }

        public void AddLoadedHandler(CbGeneric handler)
        {
            loaded += handler;
        }

        public void RemoveLoadedHandler(CbGeneric handler)
        {
            loaded -= handler;
        }

        #region IPaintPanel成员

        /// <summary>
        /// Read by OnRender and ResizeMatrix; a null Matrix makes rendering throw.
        /// </summary>
        public SoltadexMatrix Matrix { get; set; }

        #endregion

        #region 基础事件方法

        void OnMouseWheel(object sender, CPF.Input.MouseWheelEventArgs e)
        {
            // Only the vertical wheel delta is passed on, truncated to int.
            MouseWheel?.Invoke((int)e.Delta.Y);
        }

        protected override void OnCaptureMouse()
        {
            base.OnCaptureMouse();
        }

        void OnResized()
        {
            SizeChanged?.Invoke();
        }

        protected override void OnRender(DrawingContext e)
        {
            base.OnRender(e);
            CPF.Drawing.Point screenPoint = base.PointToView(new CPF.Drawing.Point(0, 0));

            CPF.Drawing.Matrix m = new CPF.Drawing.Matrix();
            CPF.Drawing.Matrix oriTransform = e.Transform;
            // globalScale is static, so GetGlobalScale returns the horizontal scale of whichever
            // panel rendered last.
            SetGlobalScale(oriTransform.M11);
            // The zoom multiplies the context's scale, for example Matrix.Scale 2 with M11 1.5
            // gives 3. The original offsets are kept, but any rotation or skew in the original
            // transform is not carried over.
            m.Scale(Matrix.Scale * oriTransform.M11, Matrix.Scale * oriTransform.M22);
            m.OffsetX = oriTransform.OffsetX;
            m.OffsetY = oriTransform.OffsetY;
            e.Transform = m;

            // The context must be bound before Paint so that handlers draw with the new transform.
            renderAdapter.SetDrawingContext(e);
            this.Paint?.Invoke(renderAdapter);
        }

        void ResizeMatrix()
        {
            float m_offX = 0;
            float m_offY = 0;
            // Both terms read the same Width, so the offset is W(1 - s)/2. The ScaleAt centre then
            // works out to -W/2: for width 200 and scale 2, offX is -100 and the centre x is 100 -
            // 200 = -100.
            m_offX = (float)(Width.Value - this.Width.Value * Matrix.Scale)/2;
            m_offY = (float)(Height.Value - this.Height.Value * Matrix.Scale) /2;

            CPF.Drawing.Matrix m = new CPF.Drawing.Matrix();
            m.ScaleAt(Matrix.Scale, Matrix.Scale, -m_offX - this.Width.Value * Matrix.Scale / 2, -m_offY - this.Height.Value * Matrix.Scale / 2);
            MatrixTransform mt = new MatrixTransform(m);
            this.RenderTransform = mt;
            this.Invalidate();
        }

        static float globalScale;

        internal static float GetGlobalScale()
        {
            return globalScale;
        }

        internal static void SetGlobalScale(float value)
        {
            globalScale = value;
        }

        void OnLostFocus()
        {
            // Scroll fires before the reset, so handlers still see the old AutoScrollPosition.
            Scroll?.Invoke();
            autoScrollPosition = new System.Drawing.Point(0, 0);
        }

        internal void HandleKeyUp(object sender, CPF.Input.KeyEventArgs e)
        {
            this.ctrlDown = false;
            var key = KeyUp;
            if (key == null)
                return;
            key((int)e.Key);
        }

        internal void HandleKeyDown(object sender, CPF.Input.KeyEventArgs e)
        {
            // The preview flag and ctrlDown use exact equality, so Ctrl+Shift counts as not Ctrl.
            int code = KeyCodeConverter.KeyCodeMap.GetCode(e.Key);
            var key = PreviewKeyDown;
            if (key != null)
                key(code, e.Modifiers == CPF.Input.InputModifiers.Control);

            ctrlDown = e.Modifiers == CPF.Input.InputModifiers.Control;
            var key2 = KeyDown;
            if (key2 == null)
                return;
            key2((int)e.Key);
        }

        void OnMouseMove(object sender, CPF.Input.MouseEventArgs e)
        {
            // Coordinates are truncated toward zero when cast to int.
            System.Drawing.Point p = new System.Drawing.Point((int)e.Location.X, (int)e.Location.Y);
            var mm = MouseMove;
            if (mm != null)
                mm(p);

            var m2 = MouseMove2;
            if (m2 != null)
                m2(p, e.LeftButton == CPF.Input.MouseButtonState.Pressed);
        }

        void OnMouseUp(object sender, CPF.Input.MouseEventArgs e)
        {
            System.Drawing.Point p = new System.Drawing.Point((int)e.Location.X, (int)e.Location.Y);
            // For button events, the bool tells whether the released button was the left one. For
            // other arguments, it tells whether the left button state reads Released.
            if (MouseUp != null)
                MouseUp(e is CPF.Input.MouseButtonEventArgs mb ? mb.MouseButton == CPF.Input.MouseButton.Left : e.LeftButton == CPF.Input.MouseButtonState.Released, p);
        }

        void OnMouseDown(object sender, CPF.Input.MouseEventArgs e)
        {
            System.Drawing.Point p = new System.Drawing.Point((int)e.Location.X, (int)e.Location.Y);
            if (MouseDown != null)
                MouseDown(e.LeftButton == CPF.Input.MouseButtonState.Pressed, p);
        }
        #endregion

        #region IPaintPanel成员

        public System.Drawing.Rectangle Bounds
        {
            get
            {
                return Imaging.ControlExtensions.GetBounds(this);
            }
        }

        int IPaintPanel.Width
        {
            // Size comes from the laid-out ActualSize and is truncated, not rounded.
            get { return (int)base.ActualSize.Width; }

        }

        int IPaintPanel.Height
        {
            get { return (int)base.ActualSize.Height; }


        }

        #endregion
        #region IPanel成员

        public bool IsDisposed
        {
            get
            {
                // A control that is not yet initialized also reports as disposed, and ActionOnUI
                // then drops actions.
                return !this.IsInitialized;
            }

        }



        /// <summary>
        /// Always white; assignments are ignored.
        /// </summary>
        public System.Drawing.Color BackColor
        {
            get
            {
                return System.Drawing.Color.White;
            }
            set
            {
   
            }
        }
        /// <summary>
        /// Holds the negated value written through the setter: setting (10, 20) stores and returns
        /// (-10, -20).
        /// </summary>
        System.Drawing.Point autoScrollPosition;
        /// <summary>
        /// Set as a positive offset and read back negated, the convention the canvas scrolls by.
        /// </summary>
        public System.Drawing.Point AutoScrollPosition
        {
            get
            {
                return autoScrollPosition;
            }
            set
            {
                autoScrollPosition = new System.Drawing.Point(-value.X, -value.Y);
            }
        }

        public bool AutoScroll
        {
            // Scrolling is not enabled here: AutoScroll is always false and AutoScrollMinSize is
            // always 100×100, and both setters discard their input.
            get { return false; }
            set { }
        }

        public System.Drawing.Size AutoScrollMinSize
        { 
            get { return new System.Drawing.Size(100, 100); }
            set { }
        }


        System.Drawing.Size IPanel.Size
        {
           get
            {
                return new System.Drawing.Size((int)base.ActualSize.Width, (int)base.ActualSize.Height);
            }
            set
            {
                // Writes the layout Width and Height, while the getter reads ActualSize rather
                // than these values.
                this.Width = value.Width;
                this.Height = value.Height;
            }
        }

        object parentWindow;
        public object ParentWindow
        {
            get { return parentWindow; }
            set { parentWindow = value; }
        }

        public void ActionOnUI(CbGeneric action)
        {
            // Before initialization, the action is silently skipped instead of queued.
            if (!this.IsInitialized)
                return;
            UiSafeInvoker.ActionOnUI(action);
            
        }

        public System.Drawing.Point GetCursorPosition() 
        {
            var mouse = CPF.Input.MouseDevice.Location;
            return new System.Drawing.Point(mouse.X, mouse.Y);
        }



        public void SetCursor(SoltadexCursor cursortype)
        {
            this.Cursor = CpfPaintHelper.Singleton.ConvertSoltadexCursor(cursortype);
        }

        public bool IsCtrlDown() 
        {
            return ctrlDown;
        }


        public ITextEditForm CreateTextEditForm(string text, TextFont textfont)
        {
            // Each call builds a new dialog seeded with the text and font.
            return new TextInputDialogs.TextInputDialog(text, textfont);
        }

        public System.Drawing.Point PointToScreen(System.Drawing.Point p) 
        {
            var sp = base.PointToScreen(new CPF.Drawing.Point(p.X, p.Y));
            // The result goes through CpfRenderHelper, while PointToClient below converts with
            // plain int casts.
            System.Drawing.Point pt = CpfRenderHelper.Convert4CPF_Point(sp);

            return pt;
        }

        public System.Drawing.Point PointToClient(System.Drawing.Point p) 
        {
            var sp = base.PointToClient(new CPF.Drawing.Point(p.X, p.Y));
            return new System.Drawing.Point((int)sp.X, (int)sp.Y);
        }

        public void Refresh() 
        {
            // Only marks the control dirty; drawing happens on the next render pass through
            // OnRender.
            base.Invalidate();
        }

        public void ShowMessageBox(string text) 
        {
            MessageBox.Show(text);
        }
        /// <summary>
        /// Explicit implementation so the interface gets the bool returned by CPF's Focus.
        /// </summary>
        bool IPaintPanel.Focus() => base.Focus();
        #endregion

    }
}
