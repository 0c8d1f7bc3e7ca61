/*
 * Data shared by every chat contract: string identifiers for message, speaker and listener, a
 * timestamp and message kind.
 */
using Telrorix.ChatRendering;
using System;

namespace Telrorix.Demos.VideoChat.Core.NetCore
{
    public class BaseChatContract
    {
        public string Guid { get; set; }
        public DateTime MessageTime { get; set; }
        public string SpeakerID { get; set; }
        public string ListenerID { get; set; }
        public ChatMessageType ChatMessageType { get; set; }
    }
}
