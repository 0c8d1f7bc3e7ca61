/*
 * Abstract base for shapes on a paint panel. It holds the style state that all shapes share (ID,
 * selection, fill colour, line colour, line width and dash) and leaves geometry, hit testing,
 * drawing and moving to subclasses. Each style property can be written two ways. The property
 * setter stores the value and raises its change callback with the shape's ID, but only when the
 * value really differs. The matching Set method stores the value without raising anything.
 * Callback delegates are non-serialized, so subscribers never travel with a serialized shape, and
 * Clone removes the four style callbacks from its copy.
 */
using System;
using ESBasic;
using SOLTADEX.Passive;
using System.Drawing;
using ESBasic.Geometry;
using System.ComponentModel;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 画板元
    /// </summary>
    [Serializable]
    public abstract class BaseView : IView, ICloneable, IDisposable
    {
        /// <summary>
        /// 类型
        /// </summary>
        [Browsable(false)]
        public abstract ViewType ViewType { get; }

        /// <summary>
        /// Backing delegate for SelectedChanged. [NonSerialized] keeps subscribers out of the
        /// serialized graph, so a deserialized shape starts with this null until handlers are added
        /// again.
        /// </summary>
        [NonSerialized]
        public CbGeneric<string, bool> selectedChanged;

        /// <summary>
        /// Like the other callback fields, this is skipped by serialization and starts null on a
        /// deserialized shape. The null checks in the setters cover that case.
        /// </summary>
        [NonSerialized]
        private CbGeneric<string, Color> filledColorChanged;

        [NonSerialized]
        private CbGeneric<string, Color> lineColorChanged;

        [NonSerialized]
        private CbGeneric<string, bool> lineDashChanged;

        [NonSerialized]
        private CbGeneric<string, float> lineWidthChanged;

        /// <summary>
        /// Protected so that subclasses overriding TextFont, Rotate or Content can raise these
        /// callbacks themselves. Nothing in this class ever invokes textFontChanged, rotated or
        /// contentChanged.
        /// </summary>
        [NonSerialized]
        protected CbGeneric<string, TextFont> textFontChanged;

        [NonSerialized]
        protected CbGeneric<string, RotateAngle> rotated;

        [NonSerialized]
        protected CbGeneric<string, string> contentChanged;

        /// <summary>
        /// 选择状态改变事件
        /// </summary>
        public event CbGeneric<string, bool> SelectedChanged
        {
            add { selectedChanged += value; }
            remove { selectedChanged -= value; }
        }

        /// <summary>
        /// 填充颜色改变
        /// </summary>
        public event CbGeneric<string, Color> FilledColorChanged
        {
            add { filledColorChanged += value; }
            remove { filledColorChanged -= value; }
        }

        /// <summary>
        /// 线条颜色改变
        /// </summary>
        public event CbGeneric<string, Color> LineColorChanged
        {
            add { lineColorChanged += value; }
            remove { lineColorChanged -= value; }
        }

        /// <summary>
        /// 线条虚实改变
        /// </summary>
        public event CbGeneric<string, bool> LineDashChanged
        {
            add { lineDashChanged += value; }
            remove { lineDashChanged -= value; }
        }

        /// <summary>
        /// 线宽改变
        /// </summary>
        public event CbGeneric<string, float> LineWidthChanged
        {
            add { lineWidthChanged += value; }
            remove { lineWidthChanged -= value; }
        }

        /// <summary>
        /// 字体改变
        /// </summary>
        public event CbGeneric<string, TextFont> TextFontChanged
        {
            add { textFontChanged += value; }
            remove { textFontChanged -= value; }
        }

        /// <summary>
        /// Fires only when a subclass invokes the protected rotated field. The base Rotate does
        /// nothing.
        /// </summary>
        public event CbGeneric<string, RotateAngle> Rotated
        {
            add { rotated += value; }
            remove { rotated -= value; }
        }

        public event CbGeneric<string, string> ContentChanged
        {
            add { contentChanged += value; }
            remove { contentChanged -= value; }
        }

        /// <summary>
        /// 中点颜色
        /// </summary>
        [NonSerialized]
        private Color color4HotPoint;
        /// <summary>
        /// The backing field is marked non-serialized, so on a deserialized shape this returns
        /// Color.Empty.
        /// </summary>
        protected Color Color4HotPoint
        {
            get { return color4HotPoint; }
        }

        /// <summary>
        /// 拉伸内容以后用于限定内容的边界
        /// </summary>
        protected Rectangle? canvasBoundary = null;
        /// <summary>
        /// Defaults to null. Subclasses can also read and write the protected field directly.
        /// </summary>
        public Rectangle? CanvasBoundary
        { 
            get { return canvasBoundary; }
            set { canvasBoundary = value; }
        }

        /// <summary>
        /// 编号
        /// </summary>
        [Category("属性")]
        [DisplayName("编号")]
        public string ID
        {
            get { return id; }
            set { id = value; }
        }
        private string id;

        /// <summary>
        /// 选择
        /// </summary>
        [Browsable(false)]
        public bool Selected
        {
            get { return selected; }
            set
            {
                // Equal assignments are ignored, so setting true twice raises selectedChanged
                // once. The callback receives the raw id field, which is null if ID was never set.
                if (value != selected)
                {
                    selected = value;
                    if (selectedChanged != null)
                    {
                        selectedChanged(id, value);
                    }
                }
            }
        }
        private bool selected;

        /// <summary>
        /// 填充颜色
        /// </summary>
        [Category("属性")]
        [DisplayName("填充颜色")]
        public Color FilledColor
        {
            get { return filledColor; }
            set
            {
                // Color's == also compares known-colour and name state, not just ARGB. So
                // Color.Red and Color.FromArgb(255, 0, 0) count as different and would raise
                // filledColorChanged.
                if (value != filledColor)
                {
                    filledColor = value;
                    if (filledColorChanged != null)
                    {
                        filledColorChanged(this.ID, value);
                    }
                }
            }
        }
        private Color filledColor;

        public void SetFilledColor(Color color)
        {
            // Writes the field directly, skipping both the equality check and the callback, so
            // subscribers never hear of this change.
            this.filledColor = color;
        }

        /// <summary>
        /// 线条颜色
        /// </summary>
        [Category("属性")]
        [DisplayName("线条颜色")]
        public Color LineColor
        {
            get { return lineColor; }
            set
            {
                if (value != lineColor)
                {
                    lineColor = value;
                    if (lineColorChanged != null)
                    {
                        lineColorChanged(ID, value);
                    }
                }
            }
        }
        private Color lineColor;

        /// <summary>
        /// Silent counterpart of the LineColor setter: no comparison and no lineColorChanged call.
        /// </summary>
        public void SetLineColor(Color color)
        {
            this.lineColor = color;
        }

        /// <summary>
        /// 线条宽度
        /// </summary>
        [Category("属性")]
        [DisplayName("线条宽度")]
        public float LineWidth
        {
            get { return lineWidth; }
            set
            {
                // Uses exact float comparison. A NaN width never equals the stored value, so
                // assigning NaN raises lineWidthChanged every time, even when NaN is already
                // stored.
                if (value != lineWidth)
                {
                    lineWidth = value;
                    if (lineWidthChanged != null)
                    {
                        lineWidthChanged(ID, value);
                    }
                }
            }
        }
        private float lineWidth;

        public void SetLineWidth(float width)
        {
            // Stores the width without raising lineWidthChanged. Any value is accepted, including
            // zero or a negative width.
            this.lineWidth = width;
        }

        /// <summary>
        /// 虚线
        /// </summary>
        [Category("属性")]
        [DisplayName("虚线")]
        public bool LineDash
        {
            get { return lineDash; }
            set
            {
                // Only a real change from solid to dash or back reaches lineDashChanged.
                if (value != lineDash)
                {
                    lineDash = value;
                    if (lineDashChanged != null)
                    {
                        lineDashChanged(ID, value);
                    }
                }
            }
        }
        private bool lineDash;

        public void SetLineDash(bool isDash)
        {
            this.lineDash = isDash;
        }

        /// <summary>
        /// 字体
        /// </summary>
        [Browsable(false)]
        public virtual TextFont TextFont
        {
            // On the base class the getter returns the private textFont field, which nothing here
            // assigns, and the setter throws away its value. The base therefore reports null, and
            // a subclass that holds a font must override both accessors.
            get { return textFont; }
            set { ;}
        }
        private TextFont textFont;

        /// <summary>
        /// 字体
        /// </summary>
        public virtual void SetTextFont(TextFont font)
        {
        }

        /// <summary>
        /// 内容
        /// </summary>
        public virtual string Content
        {
            // Base shapes carry no text: Content reads null and assignments are dropped.
            get { return null; }
            set { ;}
        }

        /// <summary>
        /// Empty on the base; only a subclass override stores content.
        /// </summary>
        public virtual void SetContent(string content)
        {
        }

        /// <summary>
        /// 移动时边框的颜色
        /// </summary>
        [Category("属性")]
        [DisplayName("移动时边框的颜色")]
        public Color Color4Moving
        {
            get { return color4Moving; }
            set { color4Moving = value; }
        }
        private Color color4Moving;

        /// <summary>
        /// 检查移动边界
        /// </summary>
        public bool CheckBoundary
        {
            // The field has no initializer, so boundary checking is off unless it is set.
            get { return checkBoundary; }
            set { checkBoundary = value; }
        }
        private bool checkBoundary;

        /// <summary>
        /// 允许旋转
        /// </summary>
        public virtual bool AllowRotate
        {
            // Returns false on the base, which matches the empty Rotate below.
            get { return false; }
        }

        /// <summary>
        /// 旋转
        /// </summary>
        public virtual void Rotate(RotateAngle angle)
        {
        }
        //--------------------------------------------------------------------

        #region 抽象成员
        /// <summary>
        /// 中心点
        /// </summary>
        [Browsable(false)]
        public abstract Point Center { get; }

        /// <summary>
        /// 边界矩形
        /// </summary>
        [Browsable(false)]
        public abstract Rectangle Bounds { get; }

        /// <summary>
        /// 测试点是否在对象的范围内
        /// </summary>
        public abstract bool Contains(Point pt);

        /// <summary>
        /// 绘制
        /// </summary>
        public abstract void Draw(ISysRender g);

        /// <summary>
        /// 移动对象
        /// </summary>
        public abstract void Move(int deltX, int deltY);

        /// <summary>
        /// 移动过程中绘制
        /// </summary>
        public abstract void DrawOnMoving(ISysRender g, Point start, Point ptNow);

        /// <summary>
        /// 鼠标左键被按下事件
        /// </summary>
        public virtual void OnClick(IPaintPanel panel, CoordinateTransformatter transformatter)
        { 
            
        }
        #endregion



        /// <summary>
        /// 拉伸过程中的绘制
        /// </summary>
        public virtual void DrawOnResizing(IResizeAction action, ISysRender g, Point ptNow)
        {
        }

        /// <summary>
        /// 拉伸
        /// </summary>
        public virtual void Resize(IResizeAction action, Point ptNow)
        {
        }

        /// <summary>
        /// 碰撞检测
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public virtual IResizeAction HotPointTest(Point pt)
        {
            // A null result means no resize handle lies under the point. Shapes that do not
            // override this never report one.
            return null;
        }

        /// <summary>
        /// 获取一个矩形, 这个矩形是Bounds矩形的膨胀.
        /// </summary>
        public virtual Rectangle GetInflateRegion(Point start, Point ptNow)
        {
            // Rectangle is a struct, so Offset changes only this local copy and leaves Bounds
            // itself unchanged.
            Rectangle rect = this.Bounds;
            // Shifts the rectangle by the drag distance and keeps its size. For example, Bounds
            // (10,20,30,40) with start (5,5) and ptNow (8,2) gives an offset of (3,-3) and a
            // result of (13,17,30,40).
            rect.Offset(ptNow.X - start.X, ptNow.Y - start.Y);
            return rect;
        }

        /// <summary>
        /// 重置事件句柄
        /// </summary>
        public void ResetEventHandler()
        {
            // Clears only the four style callbacks. selectedChanged, textFontChanged, rotated and
            // contentChanged are left as they are.
            this.filledColorChanged = null;
            this.lineColorChanged = null;
            this.lineDashChanged = null;
            this.lineWidthChanged = null;
        }

        /// <summary>
        /// 克隆
        /// </summary>
        public object Clone()
        {
            // Handlers are cleared on the shallow copy only, so the original keeps them; reference
            // fields such as the font end up shared by both objects.
            BaseView copy = (BaseView)this.MemberwiseClone();
            // MemberwiseClone keeps the runtime subclass type, so the cast to BaseView always
            // succeeds and subclass fields come along in the copy.
            copy.ResetEventHandler();
            return copy;
        }

        /// <summary>
        /// Empty on the base. Subclasses that own resources override it.
        /// </summary>
        public virtual void Dispose()
        { 
            
        }
    }
}
