/*
 * Abstract base for paint-panel shapes that keeps common style state with working defaults: white
 * fill, a black solid line of width 1, a hot-pink moving border and boundary checking on.
 * Geometry, drawing and moving are left abstract for subclasses. Each style property raises its
 * change callback with the shape's ID only when the value actually changes, while the matching Set
 * method writes silently. Callback delegates are non-serialized, so subscribers are not carried
 * through serialization. Clone strips the four style callbacks from its shallow copy, and font,
 * content, rotation, resizing and clicking are empty virtual hooks.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using SOLTADEX.Passive;
using ESBasic;

namespace SOLTADEX.Paint
{
    [Serializable]
    public abstract class BaseView : IView, ICloneable, IDisposable
    {
        [Browsable(false)]
        public abstract ViewType ViewType { get; }
        [Browsable(false)]
        public abstract Point Center { get; }
        [Browsable(false)]
        public abstract Rectangle Bounds { get; }
        public abstract bool Contains(Point pt);

        #region 基本属性及其事件
        /// <summary>
        /// Non-serialized, so a deserialized shape starts with no subscribers. The setters
        /// null-check before invoking.
        /// </summary>
        [NonSerialized]
        public CbGeneric<string, bool> selectedChanged;
        public event CbGeneric<string, bool> SelectedChanged
        { add { selectedChanged += value; } remove { selectedChanged -= value; } }

        [NonSerialized]
        private CbGeneric<string, Color> changedBackFillColor;
        public event CbGeneric<string, Color> FilledColorChanged
        { add { changedBackFillColor += value; } remove { changedBackFillColor -= value; } }

        [NonSerialized]
        private CbGeneric<string, Color> changedLineColor;
        public event CbGeneric<string, Color> LineColorChanged
        { add { changedLineColor += value; } remove { changedLineColor -= value; } }

        [NonSerialized]
        private CbGeneric<string, bool> changedDash;
        public event CbGeneric<string, bool> LineDashChanged
        { add { changedDash += value; } remove { changedDash -= value; } }

        [NonSerialized]
        private CbGeneric<string, float> changedLineWidth;
        public event CbGeneric<string, float> LineWidthChanged
        { add { changedLineWidth += value; } remove { changedLineWidth -= value; } }

        /// <summary>
        /// Protected so that subclasses can raise font, rotation and content changes. This class
        /// never invokes these three delegates.
        /// </summary>
        [NonSerialized]
        protected CbGeneric<string, TextFont> textFontChanged;
        public event CbGeneric<string, TextFont> TextFontChanged
        { add { textFontChanged += value; } remove { textFontChanged -= value; } }

        [NonSerialized]
        protected CbGeneric<string, RotateAngle> rotated;
        public event CbGeneric<string, RotateAngle> Rotated
        { add { rotated += value; } remove { rotated -= value; } }

        [NonSerialized]
        protected CbGeneric<string, string> contentChanged;
        public event CbGeneric<string, string> ContentChanged
        { add { contentChanged += value; } remove { contentChanged -= value; } }
        #endregion

        /// <summary>
        /// Formatter deserialization runs no field initializers, and this field is not serialized,
        /// so it comes back as Color.Empty. The getter below falls back to HotPink in that case.
        /// </summary>
        [NonSerialized]
        private Color hotpointColor = Color.HotPink;
        protected Color Color4HotPoint
        {
            get { return hotpointColor.IsEmpty ? Color.HotPink : hotpointColor; }
        }

        /// <summary>
        /// 限制范围
        /// </summary>
        protected Rectangle? canvasBoundary = null;

        public Rectangle? CanvasBoundary
        {
            get { return this.canvasBoundary; }
            set { this.canvasBoundary = value; }
        }



        #region IView 成员
        [Category("属性"), DisplayName("编号")]
        public string ID
        {
            // Auto-property. While unset it is null, and that null is what every change callback
            // then receives as the ID.
            get; set;
        }

        private bool _selected = false;
        [Browsable(false)]
        public bool Selected
        {
            get { return _selected; }
            // Equal assignments are ignored, so selectedChanged fires once per real change.
            set { if (value != _selected) { _selected = value; if (null != selectedChanged) { selectedChanged(ID, value); } } }
        }


        private Color _backFillColor = Color.White;
        [Category("属性"), DisplayName("填充颜色")]
        public Color FilledColor
        {
            get { return _backFillColor; }
            // Color's == also compares name and known-colour state. Assigning
            // Color.FromArgb(255,255,255) over the default Color.White therefore counts as a
            // change and raises the callback.
            set { if (value != _backFillColor) { _backFillColor = value; if (null != changedBackFillColor) { changedBackFillColor(ID, value); } } }
        }
        /// <summary>
        /// 必须通过该方法设置属性值（不触发事件）
        /// </summary>
        public void SetFilledColor(Color color)
        {
            this._backFillColor = color;
        }

        private Color _lineColor = Color.Black;
        [Category("属性"), DisplayName("线条颜色")]
        public Color LineColor
        {
            get { return _lineColor; }
            set { if (value != _lineColor) { _lineColor = value; if (null != changedLineColor) { changedLineColor(ID, value); } } }
        }
        /// <summary>
        /// 必须通过该方法设置属性值（不触发事件）
        /// </summary>
        public void SetLineColor(Color color)
        {
            this._lineColor = color;
        }

        private float _lineWidth = 1;
        [Category("属性"), DisplayName("线条宽度")]
        public float LineWidth
        {
            get { return _lineWidth; }
            // Uses exact float comparison. A NaN width never compares equal, so assigning NaN
            // raises the callback on every assignment.
            set { if (_lineWidth != value) { _lineWidth = value; if (null != changedLineWidth) { changedLineWidth(ID, value); } } }
        }
        /// <summary>
        /// 必须通过该方法设置属性值（不触发事件）
        /// </summary>
        public void SetLineWidth(float width)
        {
            this._lineWidth = width;
        }

        private bool _isDash = false;
        [Category("属性"), DisplayName("虚线")]
        public bool LineDash
        {
            get { return _isDash; }
            set { if (value != _isDash) { _isDash = value; if (null != changedDash) { changedDash(ID, value); } } }
        }
        /// <summary>
        /// 必须通过该方法设置属性值（不触发事件）
        /// </summary>
        public void SetLineDash(bool isDash)
        {
            _isDash = isDash;
        }

        private TextFont textFont;
        [Browsable(false)]
        public virtual TextFont TextFont
        {
            // The getter returns a private field that nothing in this class assigns, and the
            // setter discards its value, so the base always reports null.
            get { return textFont; }
            set { }
        }

        /// <summary>
        /// 必须通过该方法设置属性值（不触发事件）
        /// </summary>
        public virtual void SetTextFont(TextFont font)
        {

        }

        public virtual string Content
        {
            // Base shapes have no text: reads give null and writes are dropped.
            get { return null; }
            set { }
        }
        /// <summary>
        /// 必须通过该方法设置属性值（不触发事件）
        /// </summary>
        public virtual void SetContent(string content)
        {
        }

        /// <summary>
        /// Unlike the hot-point colour, this one is serialized, settable and used exactly as
        /// stored.
        /// </summary>
        private Color color4Moving = Color.HotPink;
        [Category("属性"), DisplayName("移动时边框的颜色")]
        public Color Color4Moving
        {
            get { return color4Moving; }
            set { color4Moving = value; }
        }

        /// <summary>
        /// On by default. The flag is serialized, unlike the callbacks.
        /// </summary>
        bool checkBoundary = true;
        public bool CheckBoundary
        {
            get { return checkBoundary; }
            set { checkBoundary = value; }
        }

        /// <summary>
        /// The base reports no rotation support, which matches the empty Rotate.
        /// </summary>
        public virtual bool AllowRotate
        { get { return false; } }
        public virtual void Rotate(RotateAngle angle)
        {
        }

        public virtual void OnClick(IPaintPanel panel, CoordinateTransformatter transformatter)
        {
        }


        /// <summary>
        /// 拉伸时绘制在临时图形上的方法。
        /// </summary>
        public virtual void DrawOnResizing(IResizeAction action, ISysRender g, Point ptNow)
        {
        }

        /// <summary>
        /// 拉伸时，缩放。
        /// </summary>
        public virtual void Resize(IResizeAction action, Point ptNow)
        {
        }
        public abstract void Draw(ISysRender g);
        /// <summary>
        /// A null result means no resize handle is under the point.
        /// </summary>
        public virtual IResizeAction HotPointTest(Point pt)
        {
            return null;
        }
        public abstract void Move(int deltX, int deltY);

        public abstract void DrawOnMoving(ISysRender g, Point start, Point ptNow);
        public virtual Rectangle GetInflateRegion(Point start, Point ptNow)
        {
            // Rectangle is a value type, so shifting this copy leaves Bounds unchanged. For
            // example, Bounds (10,20,30,40) dragged from (5,5) to (8,2) yields (13,17,30,40).
            Rectangle _oldRegion = this.Bounds;
            _oldRegion.Offset(ptNow.X - start.X, ptNow.Y - start.Y);
            return _oldRegion;
        }


        public void ResetEventHandler()
        {
            // Clears only the four style callbacks. The selection, font, rotation and content
            // callbacks survive.
            this.changedBackFillColor = null;
            this.changedLineColor = null;
            this.changedDash = null;
            this.changedLineWidth = null;
        }
        #endregion

        #region ICloneable 成员

        public object Clone()
        {
            // Clears the handlers on the copy, so the clone does not share
            // them. The original keeps its handlers. MemberwiseClone is shallow.
            BaseView clone = (BaseView)this.MemberwiseClone();
            // MemberwiseClone keeps the runtime subclass type, so the cast always succeeds.
            clone.ResetEventHandler();
            return clone;
        }

        #endregion

        #region IDisposable 成员

        /// <summary>
        /// Empty on the base, for subclasses that own resources.
        /// </summary>
        public virtual  void Dispose()
        {
           
        }

        #endregion
    }
}
