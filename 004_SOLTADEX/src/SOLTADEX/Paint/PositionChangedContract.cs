using System.Drawing;

namespace SOLTADEX.Paint
{
    public class PositionChangedContract
    {
                /// <summary>
                /// A null position marks the pointer closed; Position then stays at the default
                /// Point (0,0).
                /// </summary>
                public PositionChangedContract(Point? pos)
        {
            this.isDestory = false;
            if (pos == null)
                this.isDestory = true;
            else
                this.pos = (Point)pos;
        }

        Point pos;

        public Point Position
        {
            get { return pos; }
            set { pos = value; }
        }

        private bool isDestory;

        public bool Closed
        {
            get { return isDestory; }
            set { isDestory = value; }
        }
    }
}
