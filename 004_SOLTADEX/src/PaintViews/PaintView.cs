/*
 * Routes mouse input from a paint panel to the drawing element registered for the current view
 * type, and keeps shared line, fill and dash settings in step across the registered elements. The
 * manager keys one PaintElement per ViewType in _views. Each mouse handler first checks
 * _isDragging, then translates the point with _transformatter and forwards it to
 * _views[_curViewType]. UpdateCursor reads _page, which only AttachPage assigns, so a page must be
 * attached before cursor hit tests run. The second namespace holds a render view whose Render does
 * nothing.
 */
using AgfT5vxWecUbvlbI3O5;
using App.Paint.TextEditing;
using ESBasic;
using SOLTADEX.Paint;
using SOLTADEX.Passive;
using SsRd0lx5nOMjxMMlcYF;
using System.Collections.Generic;
using System.Drawing;
using wZW1plx3mt35j1KFeco;

namespace PaintViews
{
    /// <summary>
    /// Paint视窗的实现。
    /// </summary>
    internal class PaintViewManager
    {
        #region Public Methods

        /// <summary>
        /// 当当前的视图类型发生变化时发生。
        /// </summary>
        public event CbGeneric<ViewType> ViewTypeChanged;

        /// <summary>
        /// 当前的视图类型。
        /// </summary>
        public ViewType CurrentView
        {
            get { return _curViewType; }
        }

        /// <summary>
        /// 当前画线时线的颜色。
        /// </summary>
        public Color LineColor
        {
            get { return _currentLineColor; }
        }

        /// <summary>
        /// 当前画线时填充图形的颜色。
        /// </summary>
        public Color FillColor
        {
            get { return _currentFilledColor; }
        }

        /// <summary>
        /// 当前画线时线的宽度。
        /// </summary>
        public float LineWidth
        {
            get { return _currentlineWidth; }
        }

        /// <summary>
        /// 当前画线时文字的颜色。
        /// </summary>
        public System.Drawing.Color TextColor
        {
            // The Text entry is cast to TextEditShape, so this throws if _views has no Text key or
            // that entry is another PaintElement type.
            get { return ((TextEditShape)_views[ViewType.Text]).TextFont.Color; }
        }

        /// <summary>
        /// 当前画线时线是否是虚线。
        /// </summary>
        public bool Dashed
        {
            get { return _currentLineIsDash; }
        }

        /// <summary>
        /// 是否正在拖动。
        /// </summary>
        public bool IsDragging
        {
            get { return _isDragging; }
            // While this is true, the move, release and double-click handlers all return at once,
            // so no element receives points during a drag.
            set { _isDragging = value; }
        }

        /// <summary>
        /// HandleMouseMoveEvent。
        /// </summary>
        /// <param name="point">鼠标位置。</param>
        /// <param name="isMouseDown">鼠标是否处于按下状态。</param>
        private void HandleMouseMoveEvent(Point point, bool isMouseDown)
        {
            if (_isDragging)
            {
                return;
            }

            // A move with the button up forwards nothing to any element; it only refreshes the
            // cursor.
            if (!isMouseDown)
            {
                UpdateCursor();
                return;
            }

            // Elements receive the translated point, not the raw panel coordinate, so all element
            // geometry lives in the translated space.
            Point p = _transformatter.Translate(point);
            _views[_curViewType].HandleMouseMove(p);
        }

        /// <summary>
        /// HandleMouseUpEvent。
        /// </summary>
        /// <param name="isSelect">是否处于选中状态。</param>
        /// <param name="point">鼠标位置。</param>
        private void HandleMouseUpEvent(bool isSelect, Point point)
        {
            if (_isDragging)
            {
                return;
            }

            // A release outside a selection is ignored, so DrawEditor runs only when the caller
            // reports isSelect as true.
            if (!isSelect)
            {
                return;
            }

            Point p = _transformatter.Translate(point);
            _views[_curViewType].DrawEditor(p);

            // Every type except Curve falls back to Operation after one release. With Text
            // current, the release draws the editor and then switches to Operation, raising
            // ViewTypeChanged. With Curve current, the type stays Curve, so the next release again
            // goes to the curve element.
            if (_curViewType != ViewType.Curve)
            {
                ChangeCurViewType(ViewType.Operation);
            }
        }

        /// <summary>
        /// HandleMouseLeftButtonDoubleClickEvent。
        /// </summary>
        /// <param name="leftButtonDown">左键是否处于按下状态。</param>
        /// <param name="point">鼠标位置。</param>
        private void HandleMouseLeftButtonDoubleClickEvent(bool leftButtonDown, Point point)
        {
            if (_isDragging)
            {
                return;
            }

            if (!leftButtonDown)
            {
                return;
            }

            // The panel takes focus before the click is forwarded, so keyboard input after a
            // double-click reaches the panel.
            _paintPanel.Focus();
            Point newPoint = _transformatter.Translate(point);
            _views[_curViewType].HandleClick(newPoint);
        }

        /// <summary>
        /// 更新cursor
        /// </summary>
        private void UpdateCursor()
        {
            // The cursor is managed only in Operation mode; in any drawing mode it is left as the
            // panel last set it.
            if (_curViewType != ViewType.Operation)
            {
                return;
            }

            // The cursor position goes through PointToClient and then the same translation the
            // handlers use, so the hit tests below compare against element coordinates.
            Point p = _paintPanel.GetCursorPosition();
            p = _paintPanel.PointToClient(p);
            p = _transformatter.Translate(p);

            // Resize hot points are tested before shapes. A handle lying over a shape therefore
            // shows the resize action's cursor rather than the move cursor.
            IResizeAction resizeAction = _page.HotPointTest(p);
            if (resizeAction != null)
            {
                _paintPanel.SetCursor(resizeAction.Cursor);
                return;
            }

            IView view = _page.HitTest(p);
            if (view != null)
            {
                // Holding Ctrl over a hit view selects AddMoveNode instead of Move.
                _paintPanel.SetCursor(_paintPanel.IsCtrlDown() ? SoltadexCursor.AddMoveNode : SoltadexCursor.Move);
            }
            else
            {
                _paintPanel.SetCursor(SoltadexCursor.Default);
            }
        }

        /// <summary>
        /// 切换Paint视图的类型。
        /// </summary>
        /// <param name="viewType">视图类别。</param>
        public void ChangeCurViewType(ViewType viewType)
        {
            // Setting the current type again raises no event, so subscribers hear only real
            // changes.
            if (viewType == _curViewType)
            {
                return;
            }

            _curViewType = viewType;
            // An event with no subscribers is null, so it is checked before being invoked.
            if (ViewTypeChanged != null)
            {
                ViewTypeChanged(viewType);
            }
        }

        /// <summary>
        /// 设置视图中当前绘制的视图类型的线的颜色。
        /// </summary>
        /// <param name="color">设置的颜色。</param>
        public void SetLineColor(System.Drawing.Color color)
        {
            _currentLineColor = color;
            // Line colour goes to every element except FilledShape instances. Dash follows the
            // same rule, and width additionally skips TextEditShape, so a text element receives
            // colour and dash but not width.
            foreach (PaintElement view in _views.Values)
            {
                if (!(view is FilledShape))
                {
                    view.LineColor = color;
                }
            }
        }

        /// <summary>
        /// 设置视图中当前绘制的视图类型的填充色。
        /// </summary>
        /// <param name="color">设置的颜色。</param>
        public void SetFillColor(System.Drawing.Color color)
        {
            _currentFilledColor = color;
            foreach (PaintElement view in _views.Values)
            {
                // Fill colour is the mirror of line colour and reaches only FilledShape elements.
                if (view is FilledShape)
                {
                    view.FilledColor = color;
                }
            }
        }

        /// <summary>
        /// 设置视图中当前绘制的视图类型的线宽。
        /// </summary>
        /// <param name="width">线宽。</param>
        public void SetLineWidth(float width)
        {
            _currentlineWidth = width;
            foreach (PaintElement view in _views.Values)
            {
                if (!(view is FilledShape || view is TextEditShape))
                {
                    view.LineWidth = width;
                }
            }
        }

        /// <summary>
        /// 是否使用虚线。
        /// </summary>
        /// <param name="flag">布尔变量。</param>
        public void SetDashed(bool flag)
        {
            _currentLineIsDash = flag;
            foreach (PaintElement view in _views.Values)
            {
                if (!(view is FilledShape))
                {
                    view.LineDash = flag;
                }
            }
        }

        /// <summary>
        /// 设置文字的属性。
        /// </summary>
        /// <param name="font">要设置为当前值的文字的属性实例。</param>
        public void SetTextFont(TextFont font)
        {
            ((TextEditShape)_views[ViewType.Text]).TextFont = font;
        }

        /// <summary>
        /// 设置当前文本的大小。
        /// </summary>
        /// <param name="size">文本的大小。</param>
        public void SetTextSize(Size size)
        {
            ((TextEditShape)_views[ViewType.Text]).EditSize = size;
        }

        #endregion

        #region Private Member

        /// <summary>
        /// 各ViewType对应的View实例。
        /// </summary>
        private Dictionary<ViewType, PaintElement> _views;

        /// <summary>
        /// 实现PaintView的面板。
        /// </summary>
        private IPaintPanel _paintPanel;

        /// <summary>
        /// 当前正在显示的页面。
        /// </summary>
        private IPage _page;

        /// <summary>
        /// 坐标转换器。
        /// </summary>
        private CoordinateTransformatter _transformatter;

        /// <summary>
        /// 当前要绘制的视图中的线对象的颜色。
        /// </summary>
        private Color _currentLineColor;

        /// <summary>
        /// 当前要绘制的视图中的填充色。
        /// </summary>
        private Color _currentFilledColor;

        /// <summary>
        /// 当前要绘制的视图类型。
        /// </summary>
        private ViewType _curViewType;

        /// <summary>
        /// 当前画线时，线的宽度。
        /// </summary>
        private float _currentlineWidth;

        /// <summary>
        /// 绘制的线的线型：true代表虚线，false代表实线。
        /// </summary>
        private bool _currentLineIsDash;

        /// <summary>
        /// 是否正在拖动。
        /// </summary>
        private bool _isDragging;

        #endregion

        #region Private Methods

        /// <summary>
        /// 绘制视图
        /// </summary>
        /// <param name="renderer">渲染。</param>
        private void DrawView(ISysRender renderer)
        {
            // Only the element for the current view type is drawn; the other registered elements
            // are not rendered here.
            _views[_curViewType].Draw(renderer);
        }

        /// <summary>
        /// 开始绘制视图。
        /// </summary>
        /// <param name="page">要绘制的Page对象。</param>
        public void AttachPage(IPage page)
        {
            _page = page;
            // Every registered element gets BeginDraw with the same page, so calling this again
            // rebinds all of them to the new page.
            foreach (PaintElement view in _views.Values)
            {
                view.BeginDraw(page);
            }
        }

        #endregion
    }
}

namespace RenderViews
{
    /// <summary>
    /// Passes the page and panel to DrawingToolBase unchanged and adds no state of its own.
    /// </summary>
    internal class EmptyRenderView : DrawingToolBase
    {
        public EmptyRenderView(IPage page, IPaintPanel paintPanel)
            : base(page, paintPanel)
        {
        }

        /// <summary>
        /// Render is a no-op, so this view draws nothing for any renderer.
        /// </summary>
        public override void Render(ISysRender render)
        {
        }
    }
}
