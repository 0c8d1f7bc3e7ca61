/*
 * Bundles a page ID and a view ID with a float line width, each stored behind a property without
 * checks.
 */
namespace SOLTADEX.Paint
{
    public class ChangeLineWidthContract
    {
        private int pageID = 0;

        public int PageID
        {
            get { return pageID; }
            set { pageID = value; }
        }

        private string viewID;

        public string ViewID
        {
            get { return viewID; }
            set { viewID = value; }
        }

        /// <summary>
        /// Defaults to 0, and negative values are not rejected.
        /// </summary>
        private float lineWidth = 0;

        public float LineWidth
        {
            get { return lineWidth; }
            set { lineWidth = value; }
        }

    }
}
