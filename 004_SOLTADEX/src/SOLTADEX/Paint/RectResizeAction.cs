/*
 * Records a rectangle-handle resize of one view: the target view, its ID, which handle is dragged
 * and the cursor shown.
 */
using System;
using System.Runtime.CompilerServices;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 绘图对象矩形缩放事件。
    /// </summary>
    [Serializable]
    public class RectResizeAction : BaseResizeAction
    {
        public RectResizeAction()
        {
        }

        /// <summary>
        /// view must not be null, since its ID is read here.
        /// </summary>
        public RectResizeAction(IView view, RectHotPointPosition rectHotPointPosition, SOLTADEX.Passive.SoltadexCursor cursor)
        {
            this.Target = view;
            this.ViewID = view.ID;
            this.RectHotPointPosition = rectHotPointPosition;
            this.Cursor = cursor;
        }

        #region Property
        /// <summary>
        /// 改变了矩形的哪个点。
        /// </summary>
        public RectHotPointPosition RectHotPointPosition { get; set; }
        #endregion
    }
}
