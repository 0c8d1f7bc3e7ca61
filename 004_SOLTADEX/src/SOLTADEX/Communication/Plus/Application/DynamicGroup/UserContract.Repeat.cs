/*
 * Carries just one user ID, as a query keyed by that user; the empty constructor leaves UserID
 * null until it is assigned.
 */
using SOLTADEX.Communication.Basic;
using Message;

namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
     public class UserContract //查询我的群列表
    {
        public UserContract()
        {
        }

        string _UserID;
        /// <summary>
        /// UserID        
        /// </summary>
        public string UserID { get => _UserID; set => _UserID = value; }


    }
}
