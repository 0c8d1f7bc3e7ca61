/*
 * Attaches an arbitrary byte tag to a user ID; both are plain get/set properties with no
 * validation.
 */
using System.Runtime.CompilerServices;

namespace SOLTADEX.Communication.Platform.Core
{
    public class UserTagContract
    {
        private string _UserID;
        private byte[] _Tag;
        public string UserID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _UserID;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _UserID = value;
            }
        }
        
        /// <summary>
        /// The array is kept by reference, so a caller who changes it after setting Tag changes the
        /// stored tag too.
        /// </summary>
        public byte[] Tag
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Tag;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Tag = value;
            }
        }
    }
}
