/*
 * Serializable BaseRectangleView subclass that reports ViewType.Rectangle and can be built either
 * empty or from a System.Drawing.Rectangle.
 */
using System;
using System.Runtime.CompilerServices;

namespace SOLTADEX.Paint
{

    [Serializable]
    public class RectangleView : BaseRectangleView
    {
        public override ViewType ViewType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return ViewType.Rectangle; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RectangleView()
            : base()
        {
        }

        /// <summary>
        /// Forwards the given bounds to the base constructor and always sets its second argument to
        /// false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RectangleView(System.Drawing.Rectangle rect)
            : base(rect, false)
        {
        }
    }
}
