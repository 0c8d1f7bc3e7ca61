/*
 * Serializable request that describes a colour change for a single view. The page number and view
 * identifier locate the view, and the Color carries the new value. All three are plain fields
 * behind get/set properties with no checks, so a new instance holds page 0, a null view identifier
 * and the default Color until each one is assigned.
 */
namespace SOLTADEX.Paint
{
    #region Using Directives

    using System;

    #endregion Using Directives

    [Serializable]
    public class ChangeColorContract
    {
        private int _pageID;
        private string _viewID;
        /// <summary>
        /// System.Drawing.Color is a struct, so until it is set this holds Color.Empty (IsEmpty is
        /// true), which does not compare equal to a named colour such as Color.Black.
        /// </summary>
        private System.Drawing.Color _color;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ChangeColorContract()
        { }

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


        /// <summary>
        /// The setter stores the value as given, so alpha, name and known-colour state reach the
        /// receiver unchanged.
        /// </summary>
        public System.Drawing.Color Color
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._color;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this._color = value;
            }
        }
    }
}
