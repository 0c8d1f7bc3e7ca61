/*
 * Bundles a page ID and a view ID with an on/off dash flag, each kept unchecked behind a property.
 */
namespace SOLTADEX.Paint
{
    public class ChangeLineDashContract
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
        /// False unless set.
        /// </summary>
        private bool isDash;

        public bool IsDash
        {
            get { return isDash; }
            set { isDash = value; }
        }

    }
}
