using System;

namespace SOLTADEX.Paint
{
    /// <summary>
    /// Adds only its ViewType; behaviour comes from BaseRectangleView.
    /// </summary>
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
    }
}
