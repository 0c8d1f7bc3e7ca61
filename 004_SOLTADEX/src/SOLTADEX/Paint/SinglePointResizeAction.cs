/*
 * Records a resize that drags one point of a view by index rather than a rectangle handle; unlike
 * RectResizeAction it sets no cursor.
 */
using System;
using System.Runtime.CompilerServices;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// 绘图对象单点缩放操作。
    /// </summary>
    [Serializable]
    public class SinglePointResizeAction : BaseResizeAction
    {
        public SinglePointResizeAction()
        {
        }

        /// <summary>
        /// Reads view.ID, so view must not be null.
        /// </summary>
        public SinglePointResizeAction(IView view, int singlePointIndex)
        {
            this.Target = view;
            this.ViewID = view.ID;
            this.SinglePointIndex = singlePointIndex;
        }

        #region Property

        /// <summary>
        /// 拖动的哪个点。
        /// </summary>
        public int SinglePointIndex { get; set; }

        #endregion
    }
}
