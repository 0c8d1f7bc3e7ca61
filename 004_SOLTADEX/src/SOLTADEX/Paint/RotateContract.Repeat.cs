/*
 * Bundles a page ID, a view ID and a RotateAngle value behind properties and is marked
 * Serializable for .NET runtime serializers.
 */
using System;

namespace SOLTADEX.Paint
{
    [Serializable]
    public class RotateContract
    {
        private int pageID;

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
        /// Backs the RotateAngle property despite its name.
        /// </summary>
        private RotateAngle action;

        public RotateAngle RotateAngle
        {
            get { return action; }
            set { action = value; }
        }
    }
}
