/*
 * Serializable BaseRectangleView subclass that reports ViewType.Square and, unlike RectangleView,
 * has only a parameterless constructor.
 */
using System;
using System.Runtime.CompilerServices;

namespace SOLTADEX.Paint
{

    [Serializable]
    public class SquareView : BaseRectangleView
    {
        /// <summary>
        /// Code that holds a BaseRectangleView reads this value to identify the shape as a square.
        /// </summary>
        public override ViewType ViewType
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return ViewType.Square; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SquareView()
            : base()
        {
        }

    }
}
