/*
 * Bundles a page ID, a view ID and a TextFont value behind plain properties, and the Serializable
 * attribute lets .NET runtime serializers write and read its fields.
 */
using System;

namespace SOLTADEX.Paint
{
    [Serializable]
	public class ChangeFontContract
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

        private TextFont font;

        public TextFont Font
        {
            get { return font; }
            set { font = value; }
        }
    }
}
