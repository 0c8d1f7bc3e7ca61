/*
 * Associates a user ID string with a P2PAddress through two plain get/set properties; neither is
 * checked, so either may be null.
 */
using SOLTADEX.Communication.Basic.Server.UserManagement;
using System.Runtime.CompilerServices;

namespace SOLTADEX.Communication.Platform.Core
{
    public class UserAddressContract
    {
        private string _UserID;
        private P2PAddress _Address;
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
        /// The setter stores whatever P2PAddress it receives, without checking that it belongs to
        /// UserID.
        /// </summary>
        public P2PAddress Address
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _Address;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _Address = value;
            }
        }
    }
}
