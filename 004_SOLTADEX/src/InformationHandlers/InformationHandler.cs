/*
 * Implements the information handler interface with empty bodies: notices and information messages
 * are ignored.
 */
namespace InformationHandlers
{
    /// <summary>
    /// 接收客户端的以Information模式发过来的数据。
    /// </summary>
    internal class InformationHandler : IInformationHandler
    {
        #region IInformationHandler 成员

        public void HandleNotice(string currentUserToken, int msgType, byte[] mainMessage){}

        public void HandleInformation(string currentUserToken, int msgType, byte[] mainMessage){}

        /// <summary>
        /// Returns null for every token, message type and payload.
        /// </summary>
        public byte[] HandleQuery(string currentUserToken, int msgType, byte[] mainMessage)
        {
            return null;
        }
        #endregion

    }
}
