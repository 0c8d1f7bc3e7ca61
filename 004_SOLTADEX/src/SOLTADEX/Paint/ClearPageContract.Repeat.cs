/*
 * Holds only a page ID, which defaults to 0.
 */
namespace SOLTADEX.Paint
{
    public class ClearPageContract
    {
        private int pageID = 0;

        public int PageID
        {
            get { return pageID; }
            set { pageID = value; }
        }

    }
}
