/*
 * Bundles a page ID, an IResizeAction and an end Point, and Serializable lets .NET runtime
 * serializers copy its fields, which needs the action's concrete type to be serializable too.
 */
using System;
using System.Drawing;

namespace SOLTADEX.Paint
{
    [Serializable]
    public class ResizeViewContract
    {
        private int pageID;

        public int PageID
        {
            get { return pageID; }
            set { pageID = value; }
        }

        private IResizeAction action;

        public IResizeAction Action
        {
            get { return action; }
            set { action = value; }
        }

        private Point endPt;

        public Point EndPt
        {
            get { return endPt; }
            set { endPt = value; }
        }

    }
}
