/*
 * Carries a single page index, which is 0 until set.
 */
namespace SOLTADEX.Paint
{
    public class CurrentPageIndexChangedContract
    {
        private int pageIndex;

        public int PageIndex
        {
            get { return pageIndex; }
            set { pageIndex = value; }
        }
    }
}
