/*
 * Pairs a user ID with that user's P2PAddress, so the two travel together as one record.
 */
namespace SOLTADEX.Communication.Platform.Core
{
    public class UserAddressContract
    {
        /// <summary>
        /// UserID
        /// </summary>
        private string userID;

        /// <summary>
        /// UserID
        /// </summary>
        public string UserID
        {
            get { return userID; }
            set { userID = value; }
        }


        /// <summary>
        /// Address
        /// </summary>
        private SOLTADEX.Communication.Basic.Server.UserManagement.P2PAddress address;

        /// <summary>
        /// Address
        /// </summary>
        public SOLTADEX.Communication.Basic.Server.UserManagement.P2PAddress Address
        {
            get { return address; }
            // Neither property is checked, so a null address or user ID is kept as given.
            set { address = value; }
        }
        
    }
}
