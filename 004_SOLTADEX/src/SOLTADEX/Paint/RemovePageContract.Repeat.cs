/*
 * Holds just a page ID, which is 0 until it is set.
 */
namespace SOLTADEX.Paint
{
    public class RemovePageContract
    {
        private int pageID = 0;

        public int PageID
        {
            get { return pageID; }
            set { pageID = value; }
        }
    }
}
