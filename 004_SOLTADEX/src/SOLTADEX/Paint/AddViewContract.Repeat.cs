/*
 * Serializable message that pairs a page number with an IView instance, so a receiver knows which
 * page the view belongs to. Both values sit in plain fields behind unchecked get/set properties,
 * so a new instance has PageID 0 and a null View until each is set.
 */
namespace SOLTADEX.Paint
{
    #region Using Directives

    using System;

    #endregion Using Directives

    [Serializable]
    public class AddViewContract
    {
        /// <summary>
        /// Identifies the target page; any int is accepted, including 0 and negative values.
        /// </summary>
        private int _pageID;
        /// <summary>
        /// Stored as given by the setter and null until the View property is assigned.
        /// </summary>
        private IView _view;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public AddViewContract()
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


        public IView View
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._view;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this._view = value;
            }
        }
    }
}
