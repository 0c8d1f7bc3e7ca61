using ChatMessages;
using System.Net;

namespace Messaging
{
    /// <summary>
    /// A message is a header plus a payload, tied to one remote endpoint.
    /// </summary>
    interface Message
    {
        IPEndPoint GetRemoteEndPoint();

        /// <summary>
        /// 消息头。
        /// </summary>
        IMessageHeader Header { get; }

        /// <summary>
        /// 消息体的长度。
        /// </summary>
        int GetPayloadLength();

        /// <summary>
        /// 返回消息体。
        /// </summary>
        byte[] GetPayload();
    }
}
