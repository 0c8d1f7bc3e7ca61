/*
 * Links a user ID to a server ID, both plain strings stored without checks, so either may be null
 * or empty and nothing ties one to the other.
 */
using System.Runtime.CompilerServices;

namespace SOLTADEX.Communication.Platform.Core
{
    public class UserServerContract
    {
        private string _UserID;
        private string _ServerID;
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
        /// A free string; nothing here checks that it names a known server.
        /// </summary>
        public string ServerID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _ServerID;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _ServerID = value;
            }
        }
    }
}
