/*
 * Carries a client's request for contacts, with two filters: an online-only flag and a tag value.
 * Either constructor or the settable properties fill them.
 */
namespace SOLTADEX.Communication.Plus.Application.Contacts
{
    /// <summary>
    /// 客户端请求联系人
    /// </summary>
    public class ReqContactsContract
    {
        /// <summary>
        /// The parameterless constructor leaves JustOnline false and Tag null.
        /// </summary>
        public ReqContactsContract()
        {
        }

        public ReqContactsContract(bool justOnline, string tag)
        {
            this.JustOnline = justOnline;
            this.Tag = tag;
        }

        /// <summary>
        /// 只获取在线的好友
        /// </summary>
        public bool JustOnline {set;get;}

        /// <summary>
        /// 只获取标签为该值的好友
        /// </summary>
        public string Tag { set; get;}
    }
}
