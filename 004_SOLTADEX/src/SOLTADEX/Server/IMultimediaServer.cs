using ESBasic;
using SOLTADEX.Contracts;
using SOLTADEX.Passive.ShortMessages;
using System.Collections.Generic;
using SOLTADEX.Server.ExDeviceInput;

namespace SOLTADEX.Server
{
    /// <summary>
    /// Relay server that tracks online users and forwards media and messages.
    /// </summary>
    public interface IMultimediaServer
    {
        void Close();

        List<string> GetOnlineUserList();

        bool IsUserOnLine(string userID);

        int Port { get; }

        int UserCount { get; }

        IGuestFilter GuestFilter { get; set; }

        ServerAdvancedOptions Advanced { get; }

        bool AgileChannelBusyGuesserEnabled { get; set; }

        string CoursewaresRootPath { get; set; }

        event CbGeneric<string> UserConnected;

        event CbGeneric<string> UserDisconnected;

        /// <summary>
        /// Raised when an audio message cannot be delivered.
        /// </summary>
        event CbGeneric<string, string, AudioMessage> AudioMessagePostFailed;

        //ChatType, ChatGroupID, UserID
        event CbGeneric<ChatType, string, string> SomeoneJoinChatGroup;

        /// <summary>
        /// Arguments are the chat type, group ID and user ID, in the same order as
        /// SomeoneJoinChatGroup.
        /// </summary>
        event CbGeneric<ChatType, string, string> SomeoneQuitChatGroup;

        /// <summary>
        /// Reports the device type and the two user IDs involved when frames are dropped.
        /// </summary>
        event CbGeneric<MultimediaDeviceType, string, string> FrameDiscarded;

        //接收自定义消息
        event CbGeneric<string, int, byte[], string> CustomizedMessageReceived;

        //发送自定义消息
        void SendCustomizedMessage(string targetUserID, int msgType, byte[] msg, string tag);
        void SendAudioMessage(string destUserID, AudioMessage msg);

        /// <summary>
        /// Reloads the courseware list for the given whiteboard.
        /// </summary>
        void RefreshCoursewares(string whiteBoardID);

        List<string> GetMultiChatMembers(ChatType chatType, string groupID);

        /// <summary>
        /// Attaches an external capture-device source to the server.
        /// </summary>
        void SetCaptureDeviceGateway(ICaptureDeviceGateway gateway);

        //---------------webRTC-message---------------
        event CbGeneric<string, int, byte[]> WebrtcMessageReceived;
        /// <summary>
        /// The information type tells the web client how to read the bytes.
        /// </summary>
        void SendToWebrtcClient(string userID, int informationType, byte[] info);
    
    }
}
