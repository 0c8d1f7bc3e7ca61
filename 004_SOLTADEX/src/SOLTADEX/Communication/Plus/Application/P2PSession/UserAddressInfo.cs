/*
 * Serializable record that links a user ID to that user's P2P address; either property may be
 * null.
 */
using System;
using SOLTADEX.Communication.Basic.Server.UserManagement;

namespace SOLTADEX.Communication.Plus.Application.P2PSession
{
    [Serializable]
    public class UserAddressInfo
    {
        public string UserID { get; set; }

        public P2PAddress P2PAddress { get; set; }
    }
}
