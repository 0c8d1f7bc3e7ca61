/*
 * Describes one user by a single ID string, stored in a private field that stays null until set.
 */
namespace SOLTADEX.Communication.Plus.Application.Contacts
{
    /// <summary>
    /// 聊天室用户
    /// </summary>
    public class UserContract
    {
        #region public properties...
        private string userID;
        public string UserID
        {
            get { return this.userID; }
            set { this.userID = value; }
        }

        #endregion
    }
}
