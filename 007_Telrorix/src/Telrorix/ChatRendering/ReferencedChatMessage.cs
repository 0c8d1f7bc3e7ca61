/*
 * Holds the fields of a message that another message refers to: its ID, time, speaker, message
 * type and content, as text, an image with its size, a file name and size, or a card user ID.
 */
using System;
using System.Drawing;

namespace Telrorix.ChatRendering
{
    public class ReferencedChatMessage
    {
        public string MessageID { get; set; }
        public DateTime MessageTime { get; set; }
        public string SpeakerID { get; set; }
        public ChatMessageType ChatMessageType { get; set; }
        public string TextContent { get; set; }
        public object Image { get; set; }
        public Size ImageSize { get; set; }
        public string FileName { get; set; }
        public UInt64 FileSize { get; set; }
        public string CardUserID { get; set; }
    }
}
