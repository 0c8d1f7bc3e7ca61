namespace SOLTADEX.Communication.Plus.Application.DynamicGroup
{
    /// <summary>
    /// 用户协议。
    /// </summary>
    public class UserContract
    {
        public UserContract(string userID)
        {
            this.UserID = userID;
        }

        /// <summary>
        /// 构造器。
        /// </summary>
        public UserContract(){ }
        /// <summary>
        /// 用户ID。
        /// </summary>
        public string UserID { get; set; }
    }
}
