/*
 * Pairs a page ID with a view ID, set through the constructor or the properties.
 */
namespace SOLTADEX.Paint
{
    public class ChangeLevelContract
    {
        public ChangeLevelContract()
        {
        }

        /// <summary>
        /// Assigns through the public setters, so the result matches setting PageID and ViewID by
        /// hand.
        /// </summary>
        public ChangeLevelContract(int pageID, string viewID)
        {
            this.PageID = pageID;
            this.ViewID = viewID;
        }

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
       
    }
}
