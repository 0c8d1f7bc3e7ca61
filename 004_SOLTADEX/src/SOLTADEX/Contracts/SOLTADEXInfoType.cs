/*
 * Defines the integer message-type codes used by this messaging layer, as settable properties on a
 * subclass of BaseInformationTypes, along with the plain contracts some of those messages carry.
 * The contracts cover session-built notices, video frames sent to a device or broadcast to a
 * group, and the whiteboard courseware tag. Codes live on instances rather than constants, so a
 * value reassigned on one object is not seen by another, and sender and receiver only agree while
 * both keep the same numbers. CurrentCoursewareFileInfo converts between its two fields and one
 * tag string, using ToTagString and its string constructor.
 */
namespace SOLTADEX.Contracts
{
    /// <summary>
    /// 消息控制类，用于OMCS网络中间件的消息解析路由转发等功能的支撑
    /// </summary>
    public class SOLTADEXInfoTypes : SOLTADEX.Communication.Plus.Application.CustomizeInfo.BaseInformationTypes
    {
        #region 属性
        /// <summary>
        /// Default codes fall into two blocks, 300–342 and 1002–1007. No two defaults are equal.
        /// Because declaration order differs from numeric order, check the whole list for a clash
        /// before adding or changing a value.
        /// </summary>
        private int _getAuthorization = 300;

        /// <summary>
        /// 获取鉴权码
        /// </summary>
        public int GetAuthorization
        {
            get { return _getAuthorization; }
            set { _getAuthorization = value; }
        }

        private int _getConfiguration = 301;

        /// <summary>
        /// 获取Session类通讯支撑组件参数信息
        /// </summary>
        public int GetConfiguration
        {
            get { return _getConfiguration; }
            set { _getConfiguration = value; }
        }

        /// <summary>
        /// Session通知通讯构建已成功，消息内容为SessionBuiltContract
        /// </summary>
        private int _sessionBuilt = 302;

        public int SessionBuilt
        {
            get { return _sessionBuilt; }
            set { _sessionBuilt = value; }
        }

        private int _connect = 303;

        /// <summary>
        /// 用户连接
        /// </summary>
        public int Connect
        {
            get { return _connect; }
            set { _connect = value; }
        }

        private int _disconnect = 304;

        /// <summary>
        /// 用户断开连接
        /// </summary>
        public int Disconnect
        {
            get { return _disconnect; }
            set { _disconnect = value; }
        }

        private int _disconnectNotify = 305;

        /// <summary>
        /// 用户断开推送消息
        /// </summary>
        public int DisconnectNotify
        {
            get { return _disconnectNotify; }
            set { _disconnectNotify = value; }
        }

        /// <summary>
        /// The video frame code 310 comes after 305, but 306–308 are unused, and 309 is declared
        /// further down under BroadcastNotify.
        /// </summary>
        private int _videoFrameData = 310;

        /// <summary>
        /// 视频帧数据，携带VideoFrameContract
        /// </summary>
        public int VideoFrameData
        {
            get { return _videoFrameData; }
            set { _videoFrameData = value; }
        }

        private int _command2Device = 311;

        /// <summary>
        /// 命令用户设备
        /// </summary>
        public int Command2Device
        {
            get { return _command2Device; }
            set { _command2Device = value; }
        }

        #region 设备信息查询相关

        /// <summary>
        /// These device-query codes, 312 and 313, continue the 310s sequence, which resumes at 314
        /// with AudioFrameData.
        /// </summary>
        private int _queryDeviceInfo = 312;

        public int QueryDeviceInfo
        {
            get { return _queryDeviceInfo; }
            set { _queryDeviceInfo = value; }
        }

        private int _queryInitializeFinished = 313;

        public int QueryInitializeFinished
        {
            get { return _queryInitializeFinished; }
            set { _queryInitializeFinished = value; }
        }
        #endregion

        /// <summary>
        /// This is numerically the lowest code of the 309–314 run, even though it is declared after
        /// 313.
        /// </summary>
        private int _broadcastNotify = 309;

        /// <summary>
        /// 作为通用的消息推送
        /// </summary>
        public int BroadcastNotify
        {
            get { return _broadcastNotify; }
            set { _broadcastNotify = value; }
        }

        private int _audioFrameData = 314;

        /// <summary>
        /// 音频帧数据
        /// </summary>
        public int AudioFrameData
        {
            get { return _audioFrameData; }
            set { _audioFrameData = value; }
        }

        private int _getChatGroupMembers = 320;

        /// <summary>
        /// 获取聊天组成员列表
        /// </summary>
        public int GetChatGroupMembers
        {
            get { return _getChatGroupMembers; }
            set { _getChatGroupMembers = value; }
        }

        private int _requestJoinChatGroup = 321;

        /// <summary>
        /// 请求加入聊天组
        /// </summary>
        public int RequestJoinChatGroup
        {
            get { return _requestJoinChatGroup; }
            set { _requestJoinChatGroup = value; }
        }

        private int _joinChatGroupNotify = 322;

        /// <summary>
        /// 聊天成员加入推送
        /// </summary>
        public int JoinChatGroupNotify
        {
            get { return _joinChatGroupNotify; }
            set { _joinChatGroupNotify = value; }
        }

        private int _exitChatGroup = 323;

        /// <summary>
        /// 请求退出聊天组
        /// </summary>
        public int ExitChatGroup
        {
            get { return _exitChatGroup; }
            set { _exitChatGroup = value; }
        }

        private int _exitChatGroupNotify = 324;

        /// <summary>
        /// 群组成员退出聊天组推送
        /// </summary>
        public int ExitChatGroupNotify
        {
            get { return _exitChatGroupNotify; }
            set { _exitChatGroupNotify = value; }
        }

        private int _getWhiteboardWork = 330;

        /// <summary>
        /// 获取白板作业数据
        /// </summary>
        public int GetWhiteboardWork
        {
            get { return _getWhiteboardWork; }
            set { _getWhiteboardWork = value; }
        }

        /// <summary>
        /// The 340s hold the message-style codes: 340 for custom extensions, 341 for voice messages
        /// and 342 for the web-compatible audio frames.
        /// </summary>
        private int _cumtomMessage = 340;

        /// <summary>
        /// 自定义扩展消息
        /// </summary>
        public int CumtomMessage
        {
            get { return _cumtomMessage; }
            set { _cumtomMessage = value; }
        }

        private int _audioMessage = 341;

        /// <summary>
        /// 语音消息
        /// </summary>
        public int AudioMessage
        {
            get { return _audioMessage; }
            set { _audioMessage = value; }
        }

        private int _audioFrameData2 = 342;

        /// <summary>
        /// 兼容web的音频帧数据
        /// </summary>
        public int AudioFrameData2
        {
            get { return _audioFrameData2; }
            set { _audioFrameData2 = value; }
        }

        /// <summary>
        /// The second block starts here at 1002. 1002 and 1003 are the two extra video frame
        /// variants, 1004 and 1005 are their broadcast forms, 1006 forces an I-frame and 1007
        /// carries broadcast audio.
        /// </summary>
        private int _videoFrameData2 = 1002;

        /// <summary>
        /// 视频帧数据，携带VideoFrameContract(兼容web)
        /// </summary>
        public int VideoFrameData2
        {
            get { return _videoFrameData2; }
            set { _videoFrameData2 = value; }
        }

        private int _videoFrameData3 = 1003;

        /// <summary>
        /// 视频帧数据3，携带VideoFrameContract
        /// </summary>
        public int VideoFrameData3
        {
            get { return _videoFrameData3; }
            set { _videoFrameData3 = value; }
        }

        /// <summary>
        /// Declared before 1004–1006 although it holds the highest code of this block, 1007.
        /// </summary>
        private int _audioFrameData2Broadcast = 1007;

        /// <summary>
        /// 广播音频帧数据
        /// </summary>
        public int AudioFrameData2Broadcast
        {
            get { return _audioFrameData2Broadcast; }
            set { _audioFrameData2Broadcast = value; }
        }

        private int _videoFrameData2Broadcast = 1004;

        /// <summary>
        /// 广播视频帧数据，携带BroadcastVideoFrameContract
        /// </summary>
        public int VideoFrameData2Broadcast
        {
            get { return _videoFrameData2Broadcast; }
            set { _videoFrameData2Broadcast = value; }
        }

        private int _videoFrameData3Broadcast = 1005;

        /// <summary>
        /// 广播视频帧数据3，携带BroadcastVideoFrameContract
        /// </summary>
        public int VideoFrameData3Broadcast
        {
            get { return _videoFrameData3Broadcast; }
            set { _videoFrameData3Broadcast = value; }
        }

        private int _forceIFrameNotify = 1006;

        /// <summary>
        /// 强制I帧内容推送消息
        /// </summary>
        public int ForceIFrameNotify
        {
            // The expression-bodied accessors behave exactly like the block-bodied getters and
            // setters used elsewhere in this class.
            get => _forceIFrameNotify;
            set => _forceIFrameNotify = value;
        }

        #endregion
    }

    /// <summary>
    /// Session通知通讯构建已成功的Contract
    /// </summary>
    public class SessionBuiltContract
    {
        /// <summary>
        /// Leaves DestUserID null until it is set.
        /// </summary>
        public SessionBuiltContract()
        {
        }

        /// <summary>
        /// Stores the ID as given without checking it, so null or empty values are accepted.
        /// </summary>
        public SessionBuiltContract(string destUserID)
        {
            this.DestUserID = destUserID;
        }

        private string _destUserID;

        /// <summary>
        /// 通讯对方的UserID
        /// </summary>
        public string DestUserID
        {
            get { return _destUserID; }
            set { _destUserID = value; }
        }
    }

    /// <summary>
    /// 会话参会成员构建成功Contract
    /// </summary>
    public class SessionBuiltContract2
    {
        /// <summary>
        /// Leaves both user IDs null until they are set.
        /// </summary>
        public SessionBuiltContract2()
        {
        }

        /// <summary>
        /// Stores both IDs unchecked, and the same ID may be passed for owner and guest.
        /// </summary>
        public SessionBuiltContract2(string ownerUserID, string guestUserID)
        {
            this.OwnerUserID = ownerUserID;
            this.GuestUserID = guestUserID;
        }

        private string _ownerUserID;
        /// <summary>
        /// 会话创建者UserID
        /// </summary>
        public string OwnerUserID
        {
            get => _ownerUserID;
            set => _ownerUserID = value;
        }

        private string _guestUserID;
        /// <summary>
        /// 会话参与者UserID
        /// </summary>
        public string GuestUserID
        {
            get => _guestUserID;
            set => _guestUserID = value;
        }
    }

    /// <summary>
    /// 视频帧数据Contract
    /// </summary>
    public class VideoFrameContract
    {
        public VideoFrameContract()
        {
        }

        /// <summary>
        /// FrameData keeps the caller's array reference rather than a copy. Any later write into
        /// that buffer changes what this contract holds.
        /// </summary>
        public VideoFrameContract(MultimediaDeviceType multimediaDeviceType, short frameIndex, byte videoQuality, byte[] frameData)
        {
            this.MultimediaDeviceType = multimediaDeviceType;
            this.FrameIndex = frameIndex;
            this.VideoQuality = videoQuality;
            this.FrameData = frameData;
        }

        /// <summary>
        /// The backing field is named _multimediaType, while its property is MultimediaDeviceType.
        /// </summary>
        private MultimediaDeviceType _multimediaType;

        /// <summary>
        /// 多媒体设备类型
        /// </summary>
        public MultimediaDeviceType MultimediaDeviceType
        {
            get { return _multimediaType; }
            set { _multimediaType = value; }
        }

        /// <summary>
        /// Being a short, the index ranges from -32768 to 32767. Nothing in this class checks or
        /// wraps it.
        /// </summary>
        private short _frameIndex;

        /// <summary>
        /// 视频帧索引
        /// </summary>
        public short FrameIndex
        {
            set { _frameIndex = value; }
            get { return _frameIndex; }
        }

        /// <summary>
        /// Any byte from 0 to 255 is accepted, and no quality scale is enforced here.
        /// </summary>
        private byte _videoQuality;

        /// <summary>
        /// 视频质量
        /// </summary>
        public byte VideoQuality
        {
            get { return _videoQuality; }
            set { _videoQuality = value; }
        }

        private byte[] _frameData;

        /// <summary>
        /// 视频帧数据
        /// </summary>
        public byte[] FrameData
        {
            get { return _frameData; }
            set { _frameData = value; }
        }
    }

    /// <summary>
    /// 广播类型视频数据Contract
    /// </summary>
    public class BroadcastVideoFrameContract
    {
        public BroadcastVideoFrameContract()
        {
        }

        /// <summary>
        /// Mirrors VideoFrameContract, but names the target group by GroupID instead of carrying a
        /// device type. The frame array is likewise stored by reference.
        /// </summary>
        public BroadcastVideoFrameContract(string groupID, short frameIndex, byte videoQuality, byte[] frameData)
        {
            this.GroupID = groupID;
            this.FrameIndex = frameIndex;
            this.VideoQuality = videoQuality;
            this.FrameData = frameData;
        }

        private string _groupID;
        /// <summary>
        /// 群组ID
        /// </summary>
        public string GroupID
        {
            get => _groupID;
            set => _groupID = value;
        }

        private short _frameIndex;
        /// <summary>
        /// 视频帧索引
        /// </summary>
        public short FrameIndex
        {
            get => _frameIndex;
            set => _frameIndex = value;
        }

        private byte _videoQuality;
        /// <summary>
        /// 视频质量
        /// </summary>
        public byte VideoQuality
        {
            get => _videoQuality;
            set => _videoQuality = value;
        }

        private byte[] _frameData;
        /// <summary>
        /// 视频帧数据
        /// </summary>
        public byte[] FrameData
        {
            get => _frameData;
            set => _frameData = value;
        }
    }

    /// <summary>
    /// 白板作业消息标签值
    /// </summary>
    public class WBWorkTagType
    {
        /// <summary>
        /// 使用白板课程的文件列表
        /// </summary>
        public const int CoursewareList = 0;

        /// <summary>
        /// 当前使用白板课程的文件
        /// 格式：<see cref="CurrentCoursewareFileInfo.ToTagString"/>()。
        /// 如果文件名为空则为共享桌面，否则为上传的课件。
        /// </summary>
        public const int CurrentCoursewareFile = 1;
    }

    /// <summary>
    /// Packs the sharing user's ID and an optional file name or URL into a single string for the
    /// CurrentCoursewareFile tag, and parses that string back. Both fields are public and can be
    /// changed after construction.
    /// </summary>
    public class CurrentCoursewareFileInfo
    {
        /// <summary>
        /// Stores both values as given. A null fileNameOrUrl is kept as null, which ToTagString
        /// writes as the user ID alone.
        /// </summary>
        public CurrentCoursewareFileInfo(string fileNameOrUrl, string managerUserID)
        {
            this.FileNameOrUrl = fileNameOrUrl;
            this.ManagerUserID = managerUserID;
        }

        /// <summary>
        /// Reads what ToTagString wrote: the user ID up to the first slash, the file name or URL after it.
        /// </summary>
        public CurrentCoursewareFileInfo(string tagString)
        {
            // A null tag yields -1, so both fields end up null instead of throwing. Only the first
            // slash counts, so any later slashes stay in the file part.
            int slash = tagString == null ? -1 : tagString.IndexOf('/');
            // For example, "u7/docs/a.pdf" finds the slash at index 2 and gives "u7". A tag with
            // no slash, such as "u7", becomes the whole manager ID. A user ID containing '/' would
            // be split early and not read back intact.
            this.ManagerUserID = slash < 0 ? tagString : tagString.Substring(0, slash);
            // Given "u7/docs/a.pdf", this yields "docs/a.pdf". A tag ending in a slash, such as
            // "u7/", yields an empty string here rather than null.
            this.FileNameOrUrl = slash < 0 ? null : tagString.Substring(slash + 1);
        }

        /// <summary>
        /// 该文件共享操作者的UserID
        /// </summary>
        public string ManagerUserID;
        /// <summary>
        /// 文件名或文件Url，如果为空则为共享桌面。
        /// </summary>
        public string FileNameOrUrl;

        /// <summary>
        /// For example, ("u7", "docs/a.pdf") produces "u7/docs/a.pdf", which the string constructor
        /// splits back into the same two fields. A null file produces "u7", which reads back with
        /// FileNameOrUrl null. An empty file produces "u7/", which reads back as empty. A null
        /// ManagerUserID with a file present writes "/x", which reads back with an empty manager ID
        /// instead of null.
        /// </summary>
        public string ToTagString()
            => FileNameOrUrl == null ? ManagerUserID : $"{ManagerUserID}/{FileNameOrUrl}";
    }
}
