/*
 * A square shape built on BaseRectangleView. It passes true for the base flag, which RectangleView
 * leaves false.
 */
using System;

namespace SOLTADEX.Paint
{
    [Serializable]
    public class SquareView : BaseRectangleView
    {
        public override ViewType ViewType
        {
            get { return ViewType.Square; }
        }

        public SquareView()
            : base()
        {
        }

        /// <summary>
        /// One width is used for both sides: location (10,10) with width 40 gives a 40×40 box
        /// reaching (50,50).
        /// </summary>
        public SquareView(System.Drawing.Point location, int width)
            : base(new System.Drawing.Rectangle(location, new System.Drawing.Size(width, width)), true)
        {
        }
    }
}
