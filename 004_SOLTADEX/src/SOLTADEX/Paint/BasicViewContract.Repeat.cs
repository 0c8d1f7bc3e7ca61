/*
 * Identifies one view on one page by pairing an integer page number with a string view key,
 * without carrying any view content. Both values are held in plain fields behind unchecked
 * properties, so a fresh instance starts with PageID 0 and ViewID null.
 */
namespace SOLTADEX.Paint
{
    #region Using Directives


    #endregion Using Directives

    public class BasicViewContract
    {
        /// <summary>
        /// Page the view is looked up on; no range check is made.
        /// </summary>
        private int _pageID;
        /// <summary>
        /// Key of the view; null until set, and empty or repeated values are not rejected here.
        /// </summary>
        private string _viewID;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public BasicViewContract()
        {
        }

        public int PageID
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._pageID;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this._pageID = value;
            }
        }


        public string ViewID
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._viewID;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this._viewID = value;
            }
        }
    }
}
