/*
 * Bundles an integer page ID with a view ID and a content string, each stored unchecked behind a
 * property.
 */
namespace SOLTADEX.Paint
{
    public class ChangeContentContract
    {

        /// <summary>
        /// Starts at 0 until PageID is set.
        /// </summary>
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

        private string content;

        public string Content
        {
            get { return content; }
            set { content = value; }
        }
    }
}
