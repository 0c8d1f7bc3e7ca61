/*
 * Holds a zoom factor and an integer X/Y offset as three independent values and does no arithmetic
 * of its own, so any code that maps coordinates must combine them itself. A new instance has Scale
 * 0 and both offsets 0, so callers must set Scale before they divide by it.
 */
namespace SOLTADEX.Paint
{
    #region Using Directives


    #endregion Using Directives

    public class SoltadexMatrix
    {
        /// <summary>
        /// The setter stores any float unchecked, including zero, negative values and NaN.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float _scale;
        public float Scale
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => _scale;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set => _scale = value;
        }

        /// <summary>
        /// Int32 holds only whole-unit offsets, so a caller that has a fractional value must
        /// convert it before setting OffsetX or OffsetY.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.Int32 _offsetX;
        public System.Int32 OffsetX
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => _offsetX;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set => _offsetX = value;
        }
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.Int32 _offsetY;
        public System.Int32 OffsetY
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get => _offsetY;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set => _offsetY = value;
        }
    }
}
