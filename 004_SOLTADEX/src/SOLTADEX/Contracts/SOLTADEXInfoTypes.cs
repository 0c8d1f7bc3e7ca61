/*
 * Declares the integer codes for each message type in the interaction protocol, and the payload
 * classes sent with some of them. SOLTADEXInfoTypes extends BaseInformationTypes with one int
 * property per message type. The contract classes carry session setup, per-device video frames,
 * group-broadcast video frames, and whiteboard courseware state. CurrentCoursewareFileInfo can
 * flatten itself into a pipe-separated tag string.
 */
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;

namespace SOLTADEX.Contracts
{
    //交互协议的信息类型。
    public class SOLTADEXInfoTypes : BaseInformationTypes
    {
        /// <summary>
        /// No code is assigned to any property in this class, so each one stays 0 until it is set.
        /// </summary>
        public int GetAuthorization { get; set; }
        public int GetConfiguration { get; set; }
        public int SessionBuilt { get; set; } //通信新建连接： 发起方发送给接收方
        public int Connect { get; set; }
        public int Disconnect { get; set; }  //每方主动断开
        public int DisconnectNotify { get; set; }  //通知对方已经断开通信
        public int VideoFrameData { get; set; }
        public int Command2Device { get; set; }
        public int QueryDeviceInfo { get; set; }
        public int QueryInitializeFinished { get; set; }
        public int BroadcastNotify { get; set; }
        public int AudioFrameData { get; set; }
        public int GetChatGroupMembers { get; set; }  //接口调用方请求查询某个聊天群的人员
        public int RequestJoinChatGroup { get; set; }  //发出方想要加入某个聊天组
        public int JoinChatGroupNotify { get; set; }
        public int ExitChatGroup { get; set; }
        public int ExitChatGroupNotify { get; set; }
        public int GetWhiteboardWork { get; set; }  //获取当前白板作业
        public int CumtomMessage { get; set; }
        public int AudioMessage { get; set; }

        public int AudioFrameData2 { get; set; }
        public int VideoFrameData2 { get; set; }
        public int VideoFrameData3 { get; set; }

        public int AudioFrameData2Broadcast { get; set; }
        public int VideoFrameData2Broadcast { get; set; }
        public int VideoFrameData3Broadcast { get; set; }

        public int ForceIFrameNotify { get; set; }
    }

    /// <summary>
    /// 通信建立时，发送的数据协议。
    /// </summary>
    public class SessionBuiltContract
    {
        public string DestUserID { get; set; }
    }

    /// <summary>
    /// Names both ends of a session, unlike SessionBuiltContract, which names only the destination.
    /// </summary>
    public class SessionBuiltContract2
    {
        public string OwnerUserID { get; set; }
        public string GuestUserID { get; set; }
    }

    public class VideoFrameContract
    {
        public MultimediaDeviceType MultimediaDeviceType { get; set; }
        /// <summary>
        /// A short, so the index ranges from -32768 to 32767.
        /// </summary>
        public short FrameIndex { get; set; }
        public byte VideoQuality { get; set; }
        public byte[] FrameData { get; set; }
    }

    /// <summary>
    /// Same frame fields as VideoFrameContract, but addressed by GroupID instead of by
    /// MultimediaDeviceType.
    /// </summary>
    public class BroadcastVideoFrameContract
    {
        public string GroupID { get; set; } 
        public short FrameIndex { get; set; }
        public byte VideoQuality { get; set; }
        public byte[] FrameData { get; set; }
    }

    public class WBWorkTagType
    {
        /// <summary>
        /// These tag values 0 and 1 tell the two kinds of whiteboard work item apart.
        /// </summary>
        public const int CoursewareList = 0;  //课件列表
        public const int CurrentCoursewareFile = 1;  //当前课件
    }

    public class CurrentCoursewareFileInfo
    {
        public string FileNameOrUrl;  //当前课件文件名或url
        public string ManagerUserID;  //添加者

        /// <summary>
        /// For example, ManagerUserID "u1" with FileNameOrUrl "a.ppt" gives "u1|a.ppt". With a null
        /// FileNameOrUrl the result is just "u1", with no separator. An empty FileNameOrUrl still
        /// gives "u1|".
        /// </summary>
        public string ToTagString()
        {
            return FileNameOrUrl == null ? ManagerUserID : string.Format("{0}|{1}", ManagerUserID, FileNameOrUrl);
        }
    }
}
