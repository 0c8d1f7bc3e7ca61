/*
 * Reports whether it handles a message type and maps a request to a response.
 */
namespace SOLTADEX.Communication.Basic
{
    /// <summary>
    /// 客户端处理请求报文的接口。
    /// </summary>
    interface IMessageHandler
    {
        bool CanProcess(int messageType);

        Message ProcessMessage(Message request);
    }
}
