/*
 * Records which server a user is on, as a user ID paired with a server ID, both plain settable
 * strings.
 */
namespace SOLTADEX.Communication.Platform.Core
{
    /// <summary>
    /// 存储UserID和ServerID的对应关系的协议
    /// </summary>
    public class UserServerContract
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
        /// ServerID
        /// </summary>
        private string serverID;

        /// <summary>
        /// ServerID
        /// </summary>
        public string ServerID
        {
            get { return serverID; }
            // Nothing checks that the two IDs match; a null or empty server ID is kept as given.
            set { serverID = value; }
        }

    }
}
