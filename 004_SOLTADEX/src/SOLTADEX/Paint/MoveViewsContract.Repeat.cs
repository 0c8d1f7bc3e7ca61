/*
 * Bundles a page ID, a list of view ID strings and integer X and Y offsets, filled either through
 * the four-argument constructor or through the properties.
 */
using System.Collections.Generic;

namespace SOLTADEX.Paint
{
    public class MoveViewsContract
    {
        private int pageID = 0;

        public int PageID
        {
            get { return pageID; }
            set { pageID = value; }
        }

        private  List<string> views;

        public List<string> Views
        {
            get { return views; }
            set { views = value; }
        }

        private int deltX;

        public int DeltX
        {
            get { return deltX; }
            set { deltX = value; }
        }

        private int deltY;

        public int DeltY
        {
            get { return deltY; }
            set { deltY = value; }
        }

        /// <summary>
        /// Leaves Views null and all numbers at 0.
        /// </summary>
        public MoveViewsContract()
        {
        }

        public MoveViewsContract(int _pageID, List<string> _views, int _deltX, int _deltY)
        {
            this.pageID = _pageID;
            // Stores the caller's list reference, not a copy, so later edits to that list show
            // through Views.
            this.views = _views;
            this.deltX = _deltX;
            this.deltY = _deltY;
        }
    }
}
