/*
 * Holds the options of a contacts request: whether to ask only for online users, and a free tag
 * string, each kept in a private field behind a get/set property.
 */
namespace SOLTADEX.Communication.Plus.Application.Contacts
{
    /// <summary>
    /// 请求聊天室用户
    /// </summary>
    public class ReqContactsContract
    {
        #region public properties...
        /// <summary>
        /// Defaults to false, so a new request asks for every user unless set.
        /// </summary>
        private bool justOnline;
        /// <summary>
        /// 是否只请求在线用户
        /// </summary>
        public bool JustOnline
        {
            get { return this.justOnline; }
            set { this.justOnline = value; }
        }

        #endregion

        #region public properties...
        private string tag;
        /// <summary>
        /// 标记
        /// </summary>
        public string Tag
        {
            get { return this.tag; }
            set { this.tag = value; }
        }

        #endregion
    }
}
