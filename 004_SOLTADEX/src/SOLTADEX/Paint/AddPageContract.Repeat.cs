/*
 * Serializable holder that carries one Page object so it can be passed or serialized as a single
 * unit, with no validation on the Page property.
 */
namespace SOLTADEX.Paint
{
    #region Using Directives

    using System;

    #endregion Using Directives

    [Serializable]
    public class AddPageContract
    {
        /// <summary>
        /// Null or default until the setter runs; the getter returns whatever was last assigned.
        /// </summary>
        private Page _page;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public AddPageContract()
        {
        }

        public Page Page
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return this._page;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this._page = value;
            }
        }
    }
}
