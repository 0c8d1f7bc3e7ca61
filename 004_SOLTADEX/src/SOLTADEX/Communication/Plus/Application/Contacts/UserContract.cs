namespace SOLTADEX.Communication.Plus.Application.Contacts
{
    /// <summary>
    /// 联系人合约
    /// </summary>
    public class UserContract
    {
        /// <summary>
        /// 联系人ID
        /// </summary>
        public string UserID{set;get;}
    }
}
