/*
 * Pairs an integer information type with a raw byte payload; both are unchecked get/set
 * properties, so the payload may be null or empty and the type any int.
 */
using System.Runtime.CompilerServices;

namespace SOLTADEX.Communication.Platform.Core
{
    public class Information2ServerContract
    {
        private int _InformationType;
        private byte[] _Info;
        public int InformationType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _InformationType;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _InformationType = value;
            }
        }
        /// <summary>
        /// The array is returned and stored by reference, so changes made to it through either side
        /// are shared.
        /// </summary>
        public byte[] Info
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Info;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Info = value;
            }
        }
        
    }
}
