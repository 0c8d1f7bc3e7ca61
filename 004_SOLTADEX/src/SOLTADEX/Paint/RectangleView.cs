/*
 * A plain rectangle shape. All geometry and drawing come from BaseRectangleView; this class only
 * sets its ViewType.
 */
using System;
using System.Drawing;
using SOLTADEX.Passive;

namespace SOLTADEX.Paint
{
    [Serializable]
    public class RectangleView : BaseRectangleView
    {
        public override ViewType ViewType
        {
            get { return ViewType.Rectangle; }
        }

        public RectangleView()
            : base()
        { }

        /// <summary>
        /// Passes false as the base flag, which SquareView sets to true.
        /// </summary>
        public RectangleView(Rectangle rect)
            : base(rect, false)
        { }

    }
}
