using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SOLTADEX.Contracts;
using SOLTADEX.Passive;
using SOLTADEX.Passive.MultiChat;
using SOLTADEX.Service4Web;
using SOLTADEX.Passive.Audio;
using SOLTADEX.Passive.RemoteDesktop;
using SOLTADEX.Passive.ShortMessages;
using SOLTADEX.Passive.Video;
using SOLTADEX.Passive.WhiteBoard;
using SOLTADEX.Paint;
using SOLTADEX.Tools;
using ESBasic.Loggers;
using System.Drawing;
using System.IO;
using SOLTADEX;
using Messaging;
using CoursewareSync;
using RemoteViewBridge;
using WhiteBoards;
using MultimediaBridge;
using ChatGroups;

namespace RemoteControl
{
    internal class ClientSession
    {
        #region 变量定义
        private MessageSender messageSender;
        private IAgileLogger logger;
        private UserSessionHandler userSessionHandler;
        private Action<SOLTADEX.Passive.IMultimediaManager> managerConfigurator;

        public ClientSession(MessageSender messageSender, IAgileLogger logger, UserSessionHandler userSessionHandler)
        {
            this.messageSender = messageSender;
            this.logger = logger;
            this.userSessionHandler = userSessionHandler;
        }

        public Action<SOLTADEX.Passive.IMultimediaManager> GetManagerConfigurator()
        {
            return managerConfigurator;
        }

        public void SetManagerConfigurator(Action<SOLTADEX.Passive.IMultimediaManager> configurator)
        {
            managerConfigurator = configurator;
        }
        #endregion

        #region 成员变量
        /// <summary>
        /// 本房间的用户
        /// </summary>
        private string currentUserID;
        public IPEndPoint GetClientEndPoint()
        {
            return clientEndPoint;
        }
        /// <summary>
        /// 客户端IP
        /// </summary>
        private IPEndPoint clientEndPoint;
        #endregion

        #region 接收web的request
        /// <summary>
        /// 客户端发来的请求
        /// </summary>
        /// <param name="client"></param>
        /// <param name="messageType"></param>
        /// <param name="msg"></param>
        public void MessageReceived(IPEndPoint client, int messageType, string msg)
        {
            try
            {
                if (messageType < 0) return;

                //发送给OMCS的请求。  
                if (messageType >= 1000)
                {
                    userSessionHandler.RaiseJsMessageReceived(messageType, msg);
                    return;
                }

                //登陆OMCS
                if (messageType == 1)
                {
                    LogonSOLTADEXContract logonContract = JsonConvert.DeserializeObject<LogonSOLTADEXContract>(msg);
                    LoginSOLTADEX(client, logonContract);
                    return;
                }

                //从OMCS退出（和服务器的所有连接都已经关闭了）
                if (messageType == 3)
                {
                    SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().MaxVoiceSpeakerNotified -= OnMaxVoiceSpeakerNotified;
                    SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().Dispose();
                    return;
                }

                //设置OMCS全局设置
                if (messageType == 4)
                {
                    SetSoltadexSetting(msg);
                    return;
                }

                //循环请求是否有可用的视频设备
                if (messageType == 11)
                {
                    MultimediaDeviceType type = (MultimediaDeviceType)int.Parse(msg);
                    bool isWorking = SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().DeviceIsWorking(type);
                    DeviceIsWorkingContract deviceIsWorkingContract = new DeviceIsWorkingContract(type, isWorking);
                    messageSender.SendContract(client, 12, deviceIsWorkingContract);
                    return;
                }

                //关闭所有端点的访客
                if (messageType == 13)
                {
                    bool notifyGuest = false;
                    bool.TryParse(msg, out notifyGuest);
                    SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().DisconnectGuest(notifyGuest);
                    return;
                }

                //关闭访客
                if (messageType == 14)
                {
                    DisconnectGuestContract contract = JsonConvert.DeserializeObject<DisconnectGuestContract>(msg);
                    SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().DisconnectGuest(contract.GuestID, contract.MultimediaDeviceType, contract.NotifyGuest);
                    return;
                }

                //返回访客列表
                if (messageType == 15)
                {
                    MultimediaDeviceType type = (MultimediaDeviceType)int.Parse(msg);
                    var guestList = SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().GetGuests(type);
                    messageSender.SendToClient(client, 16, JsonConvert.SerializeObject(guestList));
                    return;
                }

                //查询发言人是否在线
                if (messageType == 17)
                {
                    string userID = msg;
                    bool isOnline = SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().IsUserOnline(userID);
                    messageSender.SendToClient(client, 18, isOnline.ToString());
                    return;
                }

                //返回OMCS设备列表
                if (messageType == 70)
                {
                    DeviceListContract deviceList = new DeviceListContract
                    {
                        CameraInformationList = SOLTADEX.Tools.Camera.GetCameras(),
                        MicrophoneInformationList = SOLTADEX.Tools.SoundDevice.GetMicrophones(),
                        SpeakerInformationList = SOLTADEX.Tools.SoundDevice.GetSpeakers()
                    };
                    messageSender.SendToClient(client, 71, JsonConvert.SerializeObject(deviceList));
                }

                //获取摄像头支持的图片尺寸
                if (messageType == 72)
                {
                    CameraSupportSizeContract contract = new CameraSupportSizeContract();
                    int camera_index = -1;
                    int.TryParse(msg, out camera_index);
                    contract.CameraIndex = camera_index;
                    if (camera_index >= 0)
                    {
                        List<CameraCapability> list = SOLTADEX.Tools.Camera.GetCameraCapability(camera_index);
                        List<System.Drawing.Size> imageSizeList = new List<System.Drawing.Size>();
                        foreach (CameraCapability cameraCapability in list)
                        {
                            imageSizeList.Add(cameraCapability.VideoSize);
                        }
                        contract.SizeList = imageSizeList;
                    }

                    messageSender.SendToClient(client, 73, JsonConvert.SerializeObject(contract));
                }

                //摄像头开始
                if (messageType == 30)
                {
                    bool justListen = false;
                    string ownerID = string.Empty;
                    try
                    {
                        VideoJustListenContract contract = JsonConvert.DeserializeObject<VideoJustListenContract>(msg);
                        ownerID = contract.OwnerID;
                        justListen = contract.JustListen;
                    }
                    catch (Exception)//兼容旧版本
                    {
                        ownerID = msg;
                    }
                    RemoteSessionEngine.GetInstance().BeginConnectCamera(ownerID, justListen);
                    return;
                }

                //摄像头停止
                if (messageType == 32)
                {
                    string ownerID = msg;
                    RemoteSessionEngine.GetInstance().RemoveCameraConnector(ownerID);
                    return;
                }

                //设置摄像头视频参数
                if (messageType == 34)
                {
                    SetOwnerCameraVideoParameters(msg);
                    return;
                }

                //WindowSize发生变化
                if (messageType == 38)
                {
                    WindowSizeChangedContract contract = JsonConvert.DeserializeObject<WindowSizeChangedContract>(msg);
                    if (string.IsNullOrEmpty(contract.OwnerID) || RemoteSessionEngine.GetInstance().GetCameraConnector(contract.OwnerID) == null) return;

                    DynamicCameraConnector cameraConnector = RemoteSessionEngine.GetInstance().GetCameraConnector(contract.OwnerID);
                    cameraConnector.SendWindowSizeChangedNotify(new Size(contract.NewWidth, contract.NewHeight));
                    return;
                }

                //请求I帧
                if (messageType == 39)
                {
                    RequestIFrameContract contract = JsonConvert.DeserializeObject<RequestIFrameContract>(msg);
                    if (string.IsNullOrEmpty(contract.OwnerID)) return;

                    if (contract.MultimediaDeviceType == MultimediaDeviceType.Camera)
                    {
                        DynamicCameraConnector cameraConnector = RemoteSessionEngine.GetInstance().GetCameraConnector(contract.OwnerID);
                        if (cameraConnector == null) return;
                        cameraConnector?.RequestIFrame();
                    }
                    else if (contract.MultimediaDeviceType == MultimediaDeviceType.Desktop)
                    {
                        DynamicDesktopConnector desktopConnector = RemoteSessionEngine.GetInstance().GetDesktopConnector(contract.OwnerID);
                        if (desktopConnector == null) return;
                        desktopConnector?.RequestIFrame();
                    }

                    return;
                }

                //麦克风开始
                if (messageType == 20)
                {
                    string ownerID = msg;
                    RemoteSessionEngine.GetInstance().BeginConnectMicrophone(ownerID);
                    return;
                }

                //麦克风停止
                if (messageType == 22)
                {
                    string ownerID = msg;
                    RemoteSessionEngine.GetInstance().RemoveMicrophoneConnector(ownerID);
                    return;
                }

                //静音麦克风
                if (messageType == 23)
                {
                    MuteMicrophoneContract contract = JsonConvert.DeserializeObject<MuteMicrophoneContract>(msg);
                    RemoteSessionEngine.GetInstance().SetMicrophoneMute(contract.OwnerID, contract.Mute);
                    return;
                }

                //设置麦克风参数
                if (messageType == 26)
                {
                    SetMicrophoneParameters(msg);
                    return;
                }

                //桌面开始
                if (messageType == 40)
                {
                    bool justListen = false;
                    string ownerID = string.Empty;
                    try
                    {
                        VideoJustListenContract contract = JsonConvert.DeserializeObject<VideoJustListenContract>(msg);
                        justListen = contract.JustListen;
                        ownerID = contract.OwnerID;
                    }
                    catch
                    {
                        ownerID = msg;
                    }
                    RemoteSessionEngine.GetInstance().BeginConnectDesktop(ownerID, justListen);
                    return;
                }
                //桌面停止
                if (messageType == 42)
                {
                    string ownerID = msg;
                    RemoteSessionEngine.GetInstance().RemoveDesktopConnector(ownerID);
                    return;
                }
                //设置桌面参数
                if (messageType == 44)
                {
                    SetDesktopParameters(msg);
                    return;
                }

                //桌面Move
                if (messageType == 48)
                {
                    SendMouseMoveContract contract = JsonConvert.DeserializeObject<SendMouseMoveContract>(msg);
                    RemoteSessionEngine.GetInstance().SendDesktopMouseMove(contract.OwnerID, new Point(contract.X, contract.Y));
                    return;
                }

                //发送KeyOperation
                if (messageType == 49)
                {
                    SendKeyOperationContract contract = JsonConvert.DeserializeObject<SendKeyOperationContract>(msg);
                    RemoteSessionEngine.GetInstance().SendDesktopKeyOperation(contract.OwnerID, contract.KeyValue, contract.Down);
                    return;
                }

                //发送MouseOperation
                if (messageType == 50)
                {
                    SendMouseOperationContract contract = JsonConvert.DeserializeObject<SendMouseOperationContract>(msg);
                    RemoteSessionEngine.GetInstance().SendDesktopMouseOperation(contract.OwnerID, new Point(contract.X, contract.Y), contract.LeftButton, contract.Down);
                    return;
                }

                //发送桌面切换
                if (messageType == 51)
                {
                    SendChangeOwnerDesktopIndexContract contract = JsonConvert.DeserializeObject<SendChangeOwnerDesktopIndexContract>(msg);
                    RemoteSessionEngine.GetInstance().ChangeDesktopOwnerIndex(contract.OwnerID, contract.DesktopIndex);
                    return;
                }

                //（打开）共享白板
                if (messageType == 60)
                {
                    string ownerID = msg;
                    RemoteSessionEngine.GetInstance().BeginConnectWhiteBoardConnector(ownerID);
                    return;
                }

                //关闭共享白板
                if (messageType == 62)
                {
                    string ownerID = msg;
                    RemoteSessionEngine.GetInstance().RemoveWhiteBoardConnector(ownerID);
                    return;
                }

                //设置共享白板的参数
                if (messageType == 66)
                {
                    SetWhiteBoardParameters(msg);
                    return;
                }

                //获取当前Page
                if (messageType == 112)
                {
                    string destID = msg;
                    SOLTADEX.Paint.Page page = RemoteSessionEngine.GetInstance().GetWhiteBoardCurrentPage(destID);
                    PageModel pageContract = new PageModel(page);
                    string newPageJsonContent = JsonConvert.SerializeObject(pageContract);
                    //退给发送者
                    messageSender.SendToClient(GetClientEndPoint(), messageType, newPageJsonContent);
                    return;
                }


                if (messageType == 138)
                {
                    //1.获取当前页码
                    string destID = msg;
                    int currentIndex = RemoteSessionEngine.GetInstance().GetWhiteBoardCurrentWork(destID).CurrentPageIndex;
                    //2.退回给发送者
                    messageSender.SendToClient(GetClientEndPoint(), messageType, currentIndex.ToString());
                    return;
                }

                //获取总页数
                if (messageType == 126)
                {
                    //1.获取总页数
                    string destID = msg;
                    int pageCount = GetPageCount(destID);
                    //2.退回给发送者
                    messageSender.SendToClient(GetClientEndPoint(), messageType, pageCount.ToString());
                    return;
                }

                //新建Page
                if (messageType == 127)
                {
                    string destID = msg;
                    SOLTADEX.Paint.Page newPage = AddPageToWork(destID);
                    return;
                }

                //删除当前Page
                if (messageType == 128)
                {
                    string contract = msg;
                    RemoveAllPages(contract);
                    return;
                }

                //下一页面
                if (messageType == 131)
                {
                    string contract = msg;
                    NextPage(contract);
                    return;
                }

                //前一页面
                if (messageType == 132)
                {
                    string contract = msg;
                    PreviousPage(contract);
                    return;
                }

                //跳转到第一页
                if (messageType == 129)
                {
                    string contract = msg;
                    GoToFirstPage(contract);
                    return;
                }

                //跳转到最后一页
                if (messageType == 130)
                {
                    string contract = msg;
                    GoToLastPage(contract);
                    return;
                }

                //指定图片作为当前Page背景
                if (messageType == 133)
                {
                    WhiteBoardViewContract contract = JsonConvert.DeserializeObject<WhiteBoardViewContract>(msg);
                    SendPictureViewImage(contract.DestID, contract.ViewID);
                    return;
                }

                //指定ImageID作为白板背景
                if (messageType == 134)
                {
                    string contract = msg;
                    SendSoltadexImage(contract);
                    return;
                }

                //指定图片View作为白板背景
                if (messageType == 136)
                {
                    WhiteBoardViewContract contract = JsonConvert.DeserializeObject<WhiteBoardViewContract>(msg);
                    SetPictureAsBackImage(contract.DestID, contract.ViewID);
                    return;
                }

                //移除白板背景
                if (messageType == 137)
                {
                    string destID = msg;
                    ClearBackImage(destID);
                    return;
                }

                //白板添加View
                if (messageType == 113)
                {
                    AddWhiteBoardViewContract contract = ParseAddViewContract(msg);
                    AddView(contract.DestID, contract.View);
                    return;
                }

                //白板删除View
                if (messageType == 114)
                {
                    WhiteBoardViewContract contract = JsonConvert.DeserializeObject<WhiteBoardViewContract>(msg);
                    RemoveView2(contract.DestID, contract.ViewID);
                    return;
                }

                //删除最后一个View
                if (messageType == 115)
                {
                    string contract = msg;
                    RemoveAllViews(contract);
                    return;
                }

                //置顶
                if (messageType == 139)
                {
                    WhiteBoardViewContract contract = JsonConvert.DeserializeObject<WhiteBoardViewContract>(msg);
                    BringViewToFront(contract.DestID, contract.ViewID);
                    return;
                }

                //置底
                if (messageType == 140)
                {
                    WhiteBoardViewContract contract = JsonConvert.DeserializeObject<WhiteBoardViewContract>(msg);
                    SendViewToBack(contract.DestID, contract.ViewID);
                    return;
                }

                //全选
                if (messageType == 116)
                {
                    string contract = msg;
                    SelectAllViews(contract);
                    return;
                }


                //全不选
                if (messageType == 117)
                {
                    string contract = msg;
                    SelectNoViews(contract);
                    return;
                }

                //选中指定的View集合
                if (messageType == 118)
                {
                    WhiteBoardViewsContract contract = JsonConvert.DeserializeObject<WhiteBoardViewsContract>(msg);
                    SetSelectedViews2(contract.DestID, contract.ViewIDs);
                    return;
                }

                //删除当前选中的所有View
                if (messageType == 119)
                {
                    string destID = msg;
                    RemoveSelectedViews2(destID);
                    return;
                }

                //移动当前选中的所有View
                if (messageType == 120)
                {
                    MoveSlectedViewsContract contract = JsonConvert.DeserializeObject<MoveSlectedViewsContract>(msg);
                    MoveSelectedViews(contract.DestID, contract.DeltX, contract.DeltY);
                    return;
                }

                //清空
                if (messageType == 121)
                {
                    string destID = msg;
                    ClearPage(destID);
                    return;
                }

                //改变某一顶点的View的大小
                if (messageType == 122)
                {
                    ResizeSinglePointViewContract contract = JsonConvert.DeserializeObject<ResizeSinglePointViewContract>(msg);
                    ResizeSinglePointView(contract.DestID, contract.ViewID, contract.SinglePointIndex, new Point(contract.EndX, contract.EndY));
                    return;
                }

                //改变某一顶点的矩形View的大小
                if (messageType == 123)
                {
                    ResizeRectPointViewContract contract = JsonConvert.DeserializeObject<ResizeRectPointViewContract>(msg);
                    ResizeRectView(contract.DestID, contract.ViewID, contract.PointPosition, new Point(contract.EndX, contract.EndY));
                    return;
                }

                //旋转
                if (messageType == 141)
                {
                    RotateViewContract contract = JsonConvert.DeserializeObject<RotateViewContract>(msg);
                    RotateView(contract.DestID, contract.ViewID, contract.RotateAngle);
                    return;
                }

                //获取所有课件信息
                if (messageType == 150)
                {
                    string worksID = msg;
                    AllCoursewareContract contract = GetAllCourseware(worksID);
                    messageSender.SendContract(GetClientEndPoint(), messageType, contract);
                    return;
                }

                //打开课件
                if (messageType == 151)
                {
                    BaseCoursewareContract contract = JsonConvert.DeserializeObject<BaseCoursewareContract>(msg);
                    if (contract == null || string.IsNullOrEmpty(contract.FileNameOrUrl)) return;

                    string desktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                    string fileFullName = Path.Combine(desktopFolder, contract.FileNameOrUrl);
                    if (!IsInsideFolder(desktopFolder, fileFullName)) return;

                    UploadCourseware(contract.OwnerID, fileFullName);
                    return;
                }

                //关闭课件
                if (messageType == 154)
                {
                    BaseCoursewareContract contract = JsonConvert.DeserializeObject<BaseCoursewareContract>(msg);
                    SaveCurrentCourseware(contract.OwnerID, contract.FileNameOrUrl);
                    return;
                }

                //打开课件文件
                if (messageType == 152)
                {
                    BaseCoursewareContract contract = JsonConvert.DeserializeObject<BaseCoursewareContract>(msg);
                    OpenCourseware(contract.OwnerID, contract.FileNameOrUrl);
                    return;
                }

                //报告不支持的课件文件
                if (messageType == 153)
                {
                    BaseCoursewareContract contract = JsonConvert.DeserializeObject<BaseCoursewareContract>(msg);
                    ReportUnsupportedCourseware(contract.OwnerID, contract.FileNameOrUrl);
                    return;
                }

                //加入聊天组
                if (messageType == 103)
                {
                    string sendText = msg;
                    ChatGroupManager.GetInstance().JoinChatGroup(sendText, ChatType.Video);
                    return;
                }

                //退出聊天组
                if (messageType == 104)
                {
                    string ownerID = msg;
                    ChatGroupManager.GetInstance().ExitChatGroup(ownerID, ChatType.Video);
                    return;
                }

                //开始录音
                if (messageType == 80)
                {
                    logger.LogWithTime("开始录音");
                    IAudioMessageController controller = MultimediaManagerFactory.GetSingleton().AudioMessageController;
                    if (!controller.Initialized) controller.Initialize();
                    logger.LogWithTime("启动录音");
                    controller.StartCapture();
                }

                //停止录音，并且往房间中发送一条语音消息
                if (messageType == 81)
                {
                    logger.LogWithTime("停止录音");
                    IAudioMessageController controller = MultimediaManagerFactory.GetSingleton().AudioMessageController;
                    if (!controller.Initialized || !controller.IsCapturing) return;

                    logger.LogWithTime("结束录音");
                    AudioMessage msg2 = controller.StopCapture();
                    controller.Dispose();

                    AudioMessageContract contract = new AudioMessageContract { AudioMessage = msg2 };
                    logger.LogWithTime("发送语音包");
                    messageSender.SendContract(client, 81, contract);
                }

                //播放语音
                if (messageType == 82)
                {
                    logger.LogWithTime("请求播放语音");
                    IAudioMessageController controller = MultimediaManagerFactory.GetSingleton().AudioMessageController;
                    if (!controller.Initialized) controller.Initialize();

                    AudioMessageContract contract = JsonConvert.DeserializeObject<AudioMessageContract>(msg);
                    logger.LogWithTime("播放语音");
                    controller.AudioMessagePlayer.Play(contract.AudioMessage);
                }

                if (messageType == 83)
                {
                    IAudioMessageController controller = MultimediaManagerFactory.GetSingleton().AudioMessageController;
                    if (controller == null || !controller.Initialized) return;

                    controller.AudioMessagePlayer.Stop();
                    controller.Dispose();
                }

                //发送自定义消息
                if (messageType == 9)
                {
                    CustomMessageContract contract = JsonConvert.DeserializeObject<CustomMessageContract>(msg);
                    SendCustomMessage(contract.TargetUserID, contract.MsgType, contract.GetMsgBytes(), contract.Tag);
                    return;
                }

                //返回可用的设备
                if (messageType == 72)
                {
                    int cameraIndex = Camera.GetFirstValidCamera();
                    int microphoneIndex = -1;
                    List<MicrophoneInformation> microphoneList = SOLTADEX.Tools.SoundDevice.GetMicrophones();
                    if (microphoneList.Count > 0)
                    {
                        microphoneIndex = microphoneList[0].Index;
                    }
                    int speakerIndex = -1;
                    var speakerList = SOLTADEX.Tools.SoundDevice.GetSpeakers();
                    if (speakerList.Count > 0)
                    {
                        speakerIndex = speakerList[0].Index;
                    }
                    ValidDevice validDevice = new ValidDevice { CameraIndex = cameraIndex, MicIndex = microphoneIndex, SpeakerIndex = speakerIndex };
                    SendToWeb(72, JsonConvert.SerializeObject(validDevice));
                    return;
                }

                //缩放图片
                if (messageType == 74)
                {
                    GetZoomImageDataContract contract = JsonConvert.DeserializeObject<GetZoomImageDataContract>(msg);
                    SoltadexImage image = SOLTADEX.GlobalUtil.UiDispatcher.ConvertBase64StringToImage(contract.ImageData4Base64);
                    if (image == null)
                    {
                        contract.ImageData4Base64 = "";
                    }
                    else
                    {
                        SoltadexImage smallImage = SOLTADEX.GlobalUtil.UiDispatcher.Zoom(image, contract.MaxLength);
                        contract.ImageData4Base64 = SOLTADEX.GlobalUtil.UiDispatcher.ConvertImageToBase64String(smallImage);
                    }
                    messageSender.SendContract(client, messageType, contract);
                    return;
                }
            }
            catch (Exception e)
            {
                logger.Log(e, "Main.MessageReceived", ErrorLevel.Standard);
            }
        }
        #endregion

        #region 登录OMCS
        /// <summary>
        /// 登录OMCS
        /// </summary>
        /// <param name="contract"></param>
        private void LoginSOLTADEX(IPEndPoint client, LogonSOLTADEXContract contract)
        {
            messageSender.DisconnectOtherClients(client);
            BaseResult result = new BaseResult();
            try
            {
                if (contract == null)
                {
                    result.ResultCode = 3;
                    result.FailCause = "传入的LogonContract不能为空。";
                    return;
                }

                if (SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().Available)
                {
                    result.ResultCode = 2;
                    result.FailCause = "MutimediaManager已经被初始化了, UserID=" + SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().CurrentUserID;
                    return;
                }

                SOLTADEX.GlobalUtil.SetMaxLengthOfUserID((byte)contract.MaxLengthOfUserID);

                var mm = SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton(true);
                mm.SecurityLogEnabled = true;
                mm.Disposed += OnManagerDisposed;

                mm.ConnectionInterrupted += OnConnectionInterrupted;
                mm.ConnectionRebuildSucceed += OnConnectionRebuildSucceed;
                mm.DeviceConnected += OnDeviceConnected;
                mm.DeviceDisconnected += OnDeviceDisconnected;
                mm.DeviceErrorOccurred += OnDeviceErrorOccurred;
                mm.MaxVoiceSpeakerNotified += OnMaxVoiceSpeakerNotified;
                mm.SpeakerVoiceNotified += OnSpeakerVoiceNotified;
                mm.CustomizedMessageReceived += OnCustomizedMessageReceived;

                //音视频设置
                mm.Advanced.AudioMixedStrategy = (AudioMixedStrategy)contract.AudioMixedStrategy;
                mm.Advanced.AutoAdjustCameraOutputSize = contract.AutoAdjustCameraOutputSize;
                mm.CameraDeviceIndex = contract.CameraDeviceIndex;
                mm.CameraVideoSize = new Size(contract.CameraVideoWidth, contract.CameraVideoHeight);
                mm.CameraEncodeQuality = contract.CameraEncodeQuality;
                mm.MaxCameraFrameRate = contract.MaxCameraFrameRate;
                mm.ChannelMode = (SOLTADEX.Passive.ChannelMode)contract.ChannelMode;
                mm.MicrophoneDeviceIndex = contract.MicrophoneDeviceIndex;
                mm.SpeakerIndex = contract.SpeakerIndex;
                mm.AutoReconnect = contract.AutoReconnect;

                //log配置
                string path = AppDomain.CurrentDomain.BaseDirectory;
                mm.SoltadexLogPath = System.IO.Path.Combine(path, "SOLTADEXLog");
                mm.SecurityLogEnabled = contract.SecurityLogEnabled;

                //远程桌面设置
                mm.DesktopZoomCoef = contract.DesktopZoomCoef;
                mm.DesktopEncodeQuality = contract.DesktopEncodeQuality;
                if (contract.DesktopWidth.HasValue && contract.DesktopWidth.Value != 0)
                {
                    mm.DesktopRegion = new Rectangle(
                        contract.DesktopX.Value,
                        contract.DesktopY.Value,
                        contract.DesktopWidth.Value,
                        contract.DesktopHeight.Value);
                }

                //执行登陆前设置
                GetManagerConfigurator()?.Invoke(mm);

                #region mm.Initialize();初始化多媒体。
                mm.Initialize(contract.UserID, contract.Password, contract.ServerIP, contract.ServerPort);
                #endregion

                mm.OutputAudio = contract.OutputAudio;
                mm.OutputVideo = contract.OutputVideo;
                mm.OutputDesktop = contract.OutputDesktop;

                //10. 加入到房间
                IChatGroup room = mm.ChatGroupEntrance.Join(ChatType.Video, "");

                RemoteSessionEngine.GetInstance().Initialize(messageSender, logger, client, contract.UserID, mm.ImageConverterFactory);

                ChatGroupManager.GetInstance().Initialize(messageSender, client);

                clientEndPoint = client;
                currentUserID = contract.UserID;
                userSessionHandler.RaiseServerLoggedIn(currentUserID);
                logger.LogWithTime("IP地址：" + client);
            }
            catch (Exception e)
            {
                logger.Log(e, "Main.LoginSOLTADEX", ErrorLevel.Standard);
                result.ResultCode = 1;
                result.FailCause = e.Message;
            }
            finally
            {
                messageSender.SendContract(client, 2, result);
            }
        }

        #region OMCS事件处理
        private void OnManagerDisposed()
        {
            userSessionHandler.RaiseServerLoggedOut(currentUserID);
        }

        private void OnSpeakerVoiceNotified(List<UserDecibel> list)
        {
            messageSender.SendToClient(clientEndPoint, 28, JsonConvert.SerializeObject(list));
        }

        private void OnMaxVoiceSpeakerNotified(string userID, int decibel)
        {
            MaxVoiceSpeakerNotifiedContract contract = new MaxVoiceSpeakerNotifiedContract { UserID = userID, Decibel = decibel };
            messageSender.SendContract(clientEndPoint, 27, contract);
        }

        private void OnDeviceErrorOccurred(MultimediaDeviceType deviceType, int code, string exceptionMessage)
        {
            logger.LogWithTime(string.Format("DeviceError - deviceType:{0}, code:{1}, exceptionMessage:{2}", deviceType, code, exceptionMessage));
        }

        private void OnDeviceDisconnected(string userID, MultimediaDeviceType multimediaDeviceType)
        {
            MultimediaConnectStateEventContract contract = new MultimediaConnectStateEventContract(userID, multimediaDeviceType, false);
            messageSender.SendContract(clientEndPoint, 5, contract);
        }

        private void OnDeviceConnected(string userID, MultimediaDeviceType multimediaDeviceType)
        {
            MultimediaConnectStateEventContract contract = new MultimediaConnectStateEventContract(userID, multimediaDeviceType, true);
            messageSender.SendContract(clientEndPoint, 19, contract);
        }

        /// <summary>
        /// 连接重建成功
        /// </summary>
        /// <param name="endPoint"></param>
        private void OnConnectionRebuildSucceed(IPEndPoint endPoint)
        {
            logger.LogWithTime($"connection rebuilt, and the current endpoint - {endPoint}");
            messageSender.SendToClient(clientEndPoint, 7, JsonConvert.SerializeObject(endPoint.ToString()));
        }

        private void OnConnectionInterrupted(IPEndPoint endPoint)
        {
            logger.LogWithTime($"connection interrupted, and the current endpoint - {endPoint}");
            messageSender.SendToClient(clientEndPoint, 6, JsonConvert.SerializeObject(endPoint.ToString()));

            ChatGroupManager.GetInstance().ClearGroups();

            RemoteSessionEngine.GetInstance().RemoveNonReconnectingConnectors();
        }
        #endregion
        #endregion

        #region 设置OMCS全局设置
        /// <summary>
        /// 设置OMCS全局设置
        /// </summary>
        /// <param name="msg"></param>
        private void SetSoltadexSetting(string msg)
        {
            try
            {
                JObject setItemPair = (JObject)JsonConvert.DeserializeObject(msg);
                switch (((JProperty)setItemPair.First).Name)
                {
                    case "Mute":
                        SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().Mute = (bool)(((JProperty)setItemPair.First).Value);
                        break;
                    case "SpeakerIndex":
                        SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().SpeakerIndex = (int)(((JProperty)setItemPair.First).Value);
                        break;
                    case "CameraDeviceIndex":
                        SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().CameraDeviceIndex = (int)(((JProperty)setItemPair.First).Value);
                        break;
                    case "MicrophoneDeviceIndex":
                        SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().MicrophoneDeviceIndex = (int)(((JProperty)setItemPair.First).Value);
                        break;
                    case "OutputAudio":
                        SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().OutputAudio = (bool)(((JProperty)setItemPair.First).Value);
                        break;
                    case "OutputVideo":
                        SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().OutputVideo = (bool)(((JProperty)setItemPair.First).Value);
                        break;
                    case "ChannelMode":
                        SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().ChannelMode = (SOLTADEX.Passive.ChannelMode)(int)(((JProperty)setItemPair.First).Value);
                        break;
                    case "SoltadexLogPath":
                        SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().SoltadexLogPath = (string)(((JProperty)setItemPair.First).Value);
                        break;
                    case "CameraVideoSize":
                        SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().CameraVideoSize = new Size((int)(((JProperty)setItemPair.First).Value), (int)(((JProperty)setItemPair.Last).Value));
                        break;
                    case "CameraEncodeQuality":
                        SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().CameraEncodeQuality = (int)(((JProperty)setItemPair.First).Value);
                        break;
                    case "MaxCameraFrameRate":
                        SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().MaxCameraFrameRate = (int)(((JProperty)setItemPair.First).Value);
                        break;
                    case "SecurityLogEnabled":
                        SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().SecurityLogEnabled = (bool)(((JProperty)setItemPair.First).Value);
                        break;
                    case "OutputDesktop":
                        SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().OutputDesktop = (bool)(((JProperty)setItemPair.First).Value);
                        break;
                    case "DesktopZoomCoef":
                        SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().DesktopZoomCoef = (int)(((JProperty)setItemPair.First).Value);
                        break;
                    case "DesktopEncodeQuality":
                        SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().DesktopEncodeQuality = (int)(((JProperty)setItemPair.First).Value);
                        break;
                    case "DesktopRegion":
                        int x = (int)(setItemPair.GetValue(nameof(Rectangle.X)));
                        int y = (int)(setItemPair.GetValue(nameof(Rectangle.Y)));
                        int width = (int)(setItemPair.GetValue(nameof(Rectangle.Width)));
                        int height = (int)(setItemPair.GetValue(nameof(Rectangle.Height)));
                        SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().DesktopRegion = new Rectangle(x, y, width, height);
                        break;
                }
            }
            catch (Exception e)
            {
                logger.LogWithTime("SetSoltadexSetting error:" + e.Message);
            }

        }
        #endregion


        #region 设置视频参数
        /// <summary>
        /// 设置视频参数
        /// </summary>
        /// <param name="msg"></param>
        private void SetOwnerCameraVideoParameters(string msg)
        {
            try
            {
                JObject dic = (JObject)JsonConvert.DeserializeObject(msg);

                string ownerID = ((JValue)((JProperty)dic.First).Value).Value.ToString();

                bool isEmpty = string.IsNullOrEmpty(ownerID);
                if (isEmpty) return;

                DynamicCameraConnector cameraConnector = RemoteSessionEngine.GetInstance().GetCameraConnector(ownerID);
                if (cameraConnector == null) return;

                if (((JProperty)dic.First.Next).Name == "DisplayVideoParameters")
                {
                    cameraConnector.DisplayVideoParameters = (bool)((JProperty)dic.First.Next).Value;
                    return;
                }
                if (((JProperty)dic.First.Next).Name == "AutoReconnect")
                {
                    cameraConnector.AutoReconnect = (bool)((JProperty)dic.First.Next).Value;
                    return;
                }
                if (((JProperty)dic.First.Next).Name == "OutputVideo")
                {
                    cameraConnector.ChangeOwnerOutput((bool)((JProperty)dic.First.Next).Value);
                    return;
                }

                if (((JProperty)dic.First.Next).Name == "CameraVideoSize" && cameraConnector != null)
                {
                    cameraConnector.ChangeOwnerCameraVideoSize(new Size((int)((JProperty)dic.First.Next).Value, (int)((JProperty)dic.First.Next.Next).Value));
                    return;
                }

            }
            catch (Exception e)
            {
                logger.LogWithTime($"SetOwnerCameraVideoParameters error:{e.Message}");
            }
        }
        #endregion


        #region 设置麦克风参数
        /// <summary>
        /// 设置麦克风参数
        /// </summary>
        /// <param name="msg"></param>
        private void SetMicrophoneParameters(string msg)
        {
            JObject dic = (JObject)JsonConvert.DeserializeObject(msg);

            string ownerID = ((JValue)((JProperty)dic.First).Value).Value.ToString();
            bool isEmpty = string.IsNullOrEmpty(ownerID);
            if (isEmpty) return;

            MicrophoneConnector microphoneConnector = RemoteSessionEngine.GetInstance().GetMicrophoneConnector(ownerID);
            if (microphoneConnector == null) return;

            if (((JProperty)dic.First.Next).Name == "Mute")
            {
                microphoneConnector.Mute = bool.Parse(((JProperty)dic.First.Next).Value.ToString());
                return;
            }
            if (((JProperty)dic.First.Next).Name == "AutoReconnect")
            {
                microphoneConnector.AutoReconnect = (bool)((JProperty)dic.First.Next).Value;
                return;
            }
        }
        #endregion


        #region 设置远程桌面参数
        /// <summary>
        /// 设置远程桌面参数
        /// </summary>
        /// <param name="msg"></param>
        private void SetDesktopParameters(string msg)
        {
            try
            {
                JObject dic = (JObject)JsonConvert.DeserializeObject(msg);
                string ownerID = ((JValue)((JProperty)dic.First).Value).Value.ToString();

                bool isEmpty = string.IsNullOrEmpty(ownerID);
                if (isEmpty) return;

                DynamicDesktopConnector connector = RemoteSessionEngine.GetInstance().GetDesktopConnector(ownerID);
                if (connector == null) return;

                if (((JProperty)dic.First.Next).Name == "DisplayVideoParameters")
                {
                    connector.DisplayVideoParameters = (bool)((JProperty)dic.First.Next).Value;
                    return;
                }
                if (((JProperty)dic.First.Next).Name == "AutoReconnect")
                {
                    connector.AutoReconnect = (bool)((JProperty)dic.First.Next).Value;
                    return;
                }
                if (((JProperty)dic.First.Next).Name == "ChangeOwnerOutput")
                {
                    connector.ChangeOwnerOutput((bool)((JProperty)dic.First.Next).Value);
                    return;
                }

                if (((JProperty)dic.First.Next).Name == "WatchingOnly")
                {
                    connector.WatchingOnly = (bool)((JProperty)dic.First.Next).Value;
                    return;
                }

                if (((JProperty)dic.First.Next).Name == "ShowMouseCursor")
                {
                    connector.ShowMouseCursor = (bool)((JProperty)dic.First.Next).Value;
                    return;
                }

            }
            catch (Exception e)
            {
                logger.LogWithTime($"SetDesktopParameters error:{e.Message}");
            }
        }
        #endregion

        #region 设置共享白板参数
        /// <summary>
        /// 设置共享白板参数
        /// </summary>
        /// <param name="msg"></param>
        private void SetWhiteBoardParameters(string msg)
        {
            JObject dic = (JObject)JsonConvert.DeserializeObject(msg);

            string value = ((JValue)((JProperty)dic.First).Value).Value.ToString();
            bool isEmpty = string.IsNullOrEmpty(value);
            if (isEmpty) return;

            DynamicWhiteBoardConnector connector = RemoteSessionEngine.GetInstance().GetWhiteBoardConnector(value);
            if (connector == null) return;

            if (((JProperty)dic.First.Next).Name == "AutoReconnect")
            {
                connector.AutoReconnect = (bool)((JProperty)dic.First.Next).Value;
                return;
            }
        }
        #endregion


        #region 调用OMCS的方法

        #region 课件及白板
        /// <summary>
        /// 返回某消息类型未实现的说明
        /// </summary>
        /// <param name="msg"></param>
        private string GetUnimplementedMessage(string msg)
        {
            return "SOLTADEX.Netcore has been unimplemented, MessageType=" + msg;
        }
        #endregion

        #region 推送OMCS的消息给web端

        /// <summary>
        /// 发送消息给web
        /// </summary>
        /// <param name="messageType"></param>
        /// <param name="msg"></param>
        private void SendToWeb(int messageType, string msg)
        {
            messageSender.SendToClient(GetClientEndPoint(), messageType, msg);
        }

        /// <summary>
        /// 发送消息给web，告知View被移除了。
        /// </summary>
        private void NotifyViewRemoved(int pageID, string viewID)
        {
            WhiteBoardViewRemovedPassiveContract contract = new WhiteBoardViewRemovedPassiveContract();
            contract.PageID = pageID;
            contract.ViewID = viewID;
            SendToWeb(125, JsonConvert.SerializeObject(contract));
        }

        /// <summary>
        /// 发送消息给Web，告知这些View被选中了。
        /// </summary>
        /// <param name="viewIDs"></param>
        private void NotifySelectedViewsChanged(int pageID, List<string> viewIDs)
        {
            WhiteBoardViewChangedPassiveContract contract = new WhiteBoardViewChangedPassiveContract();
            contract.PageID = pageID;
            contract.ViewIDs = viewIDs;

            SendToWeb(124, JsonConvert.SerializeObject(contract));
        }

        #region 命令解析
        /// <summary>
        /// 解析命令
        /// </summary>
        /// <param name="msg"></param>
        private AddWhiteBoardViewContract ParseAddViewContract(string msg)
        {
            AddWhiteBoardViewContract contract;
            try
            {
                JObject dic = JObject.Parse(msg);

                contract = new AddWhiteBoardViewContract();

                contract.DestID = dic["PageID"].ToString();

                ViewType viewType = dic["View"]["ViewType"].ToObject<ViewType>();
                string viewContent = dic["View"].ToString();

                IView view = null;
                if (viewType == ViewType.Curve)
                {
                    CurveView2 curveContract = JsonConvert.DeserializeObject<CurveView2>(viewContent);
                    view = new SOLTADEX.Paint.CurveView(curveContract.Points.ToArray());
                    view.ID = curveContract.ID;
                    view.Selected = curveContract.Selected;
                    view.CheckBoundary = curveContract.CheckBoundary;
                    view.LineDash = curveContract.LineDash;
                    view.Content = curveContract.Content;
                    view.LineWidth = curveContract.LineWidth;
                    view.LineColor = curveContract.LineColor;
                    view.Color4Moving = curveContract.Color4Moving;
                }
                else if (viewType == ViewType.Text)
                {
                    view = JsonConvert.DeserializeObject<SOLTADEX.Paint.TextView>(viewContent);
                }
                else if (viewType == ViewType.Triangle)
                {
                    TriangleView2 triangleContract = JsonConvert.DeserializeObject<TriangleView2>(viewContent);
                    view = new SOLTADEX.Paint.TriangleView(triangleContract.Points.ToArray());
                    view.ID = triangleContract.ID;
                    view.Selected = triangleContract.Selected;
                    view.LineWidth = triangleContract.LineWidth;
                    view.LineColor = triangleContract.LineColor;
                    view.FilledColor = triangleContract.FilledColor;
                    view.Content = triangleContract.Content;
                    view.Color4Moving = triangleContract.Color4Moving;
                }
                else if (viewType == ViewType.Square)
                {
                    view = JsonConvert.DeserializeObject<SOLTADEX.Paint.SquareView>(viewContent);
                }
                else if (viewType == ViewType.Ellipse)
                {
                    view = JsonConvert.DeserializeObject<SOLTADEX.Paint.EllipseView>(viewContent);
                }
                else if (viewType == ViewType.Picture)
                {
                    view = JsonConvert.DeserializeObject<SOLTADEX.Paint.PictureView>(viewContent);
                }
                else if (viewType == ViewType.Line || viewType == ViewType.DirectionLine || viewType == ViewType.BidirectionLine)
                {
                    view = JsonConvert.DeserializeObject<SOLTADEX.Paint.LineView>(viewContent);
                }
                else if (viewType == ViewType.Elbow)
                {
                    view = JsonConvert.DeserializeObject<SOLTADEX.Paint.ElbowView>(viewContent);
                }
                else if (viewType == ViewType.Rectangle)
                {
                    view = JsonConvert.DeserializeObject<SOLTADEX.Paint.RectangleView>(viewContent);
                }
                else
                {
                    return null;
                }
                contract.View = view;
                return contract;
            }
            catch (Exception e)
            {
                logger.LogWithTime(e.Message);
                contract = null;
                return contract;
            }
        }
        #endregion

        private bool HasRepeatedPoint(List<Point> mPointList)
        {
            if (mPointList == null || mPointList.Count == 0) return false;
            for (int i = mPointList.Count - 1; i > 0; i--)
            {
                if (mPointList[i].Equals(mPointList[i - 1]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取从Web上发动过来的当前白板
        /// </summary>
        /// <param name="mDestID"></param>
        /// <returns></returns>
        public SOLTADEX.Paint.Page GetPage(string mDestID)
        {
            return RemoteSessionEngine.GetInstance().GetWhiteBoardCurrentPage(mDestID);
        }

        /// <summary>
        /// 获取总页面数
        /// </summary>
        /// <param name="mDestID"></param>
        internal int GetPageCount(string mDestID)
        {
            int pageCount = 0;
            IWork page = RemoteSessionEngine.GetInstance().GetWhiteBoardCurrentWork(mDestID);
            if (page == null)
            {
                return pageCount;
            }

            return page.PageCount;
        }

        /// <summary>
        /// 新建一个Page并设为当前页，白板不存在时返回null。
        /// </summary>
        /// <param name="mDestID"></param>
        /// <returns></returns>
        internal SOLTADEX.Paint.Page AddPageToWork(string mDestID)
        {
            SOLTADEX.Paint.Page page = null;
            IWork host = RemoteSessionEngine.GetInstance().GetWhiteBoardCurrentWork(mDestID);
            if (host != null)
            {
                SOLTADEX.Paint.Page newPage = host.NewPage(true);
                host.SetCurrentPage(host.PageCount - 1, true);
                page = newPage;
            }
            return page;
        }

        /// <summary>
        /// 删除当前Page，并回到原来的页码
        /// </summary>
        /// <param name="mDestID"></param>
        internal void RemoveAllPages(string mDestID)
        {
            SOLTADEX.Paint.Page currentPage = RemoteSessionEngine.GetInstance().GetWhiteBoardCurrentPage(mDestID);
            IWork work = RemoteSessionEngine.GetInstance().GetWhiteBoardCurrentWork(mDestID);
            int? currentIndex = work?.CurrentPageIndex;
            IWork host = RemoteSessionEngine.GetInstance().GetWhiteBoardCurrentWork(mDestID);
            if (host != null)
            {
                host.RemovePage(currentPage.PageID);
            }
            if (currentIndex.HasValue)
            {
                RemoteSessionEngine.GetInstance().GetWhiteBoardCurrentWork(mDestID).SetCurrentPage(currentIndex.Value, true);
            }
        }

        /// <summary>
        /// 下一个Page
        /// </summary>
        /// <param name="mDestID"></param>
        internal void NextPage(string mDestID)
        {
            IWork page = RemoteSessionEngine.GetInstance().GetWhiteBoardCurrentWork(mDestID);
            page?.Next();
        }

        /// <summary>
        /// 前一个Page
        /// </summary>
        /// <param name="mDestID"></param>
        internal void PreviousPage(string mDestID)
        {
            IWork page = RemoteSessionEngine.GetInstance().GetWhiteBoardCurrentWork(mDestID);
            page?.Prev();
        }

        /// <summary>
        /// 跳转到第一页
        /// </summary>
        /// <param name="mDestID"></param>
        internal void GoToFirstPage(string mDestID)
        {
            IWork page = RemoteSessionEngine.GetInstance().GetWhiteBoardCurrentWork(mDestID);

            page?.SetCurrentPage(0, true);
        }

        /// <summary>
        /// 跳转到最后一页
        /// </summary>
        /// <param name="mDestID"></param>
        internal void GoToLastPage(string mDestID)
        {
            IWork page = RemoteSessionEngine.GetInstance().GetWhiteBoardCurrentWork(mDestID);
            if (page == null) return;

            page.SetCurrentPage(page.PageCount - 1, true);
        }

        /// <summary>
        /// 当前白板增加一个View
        /// </summary>
        /// <param name="mDestID"></param>
        /// <param name="view"></param>
        public string AddView(string mDestID, IView view)
        {
            string mAddedViewID = string.Empty;
            if (view == null)
            {
                return mAddedViewID;
            }
            Page page = GetPage(mDestID);
            if (page == null)
            {
                return mAddedViewID;
            }
            mAddedViewID = page.NewView(view, true);
            return mAddedViewID;
        }

        /// <summary>
        /// 白板移除一个View
        /// </summary>
        /// <param name="mDestID"></param>
        /// <param name="viewID"></param>
        public void RemoveView2(string mDestID, string viewID)
        {
            GetPage(mDestID)?.RemoveView(viewID);
        }

        /// <summary>
        /// 移除当前页的最后一个View
        /// </summary>
        /// <param name="mDestID"></param>
        public void RemoveAllViews(string mDestID)
        {
            Page page = GetPage(mDestID);
            if (page != null)
            {
                RemoveView2(mDestID, page.LastViewID);
            }
        }

        /// <summary>
        /// 选中所有view
        /// </summary>
        /// <param name="mDestID"></param>
        public void SelectAllViews(string mDestID)
        {
            GetPage(mDestID)?.SelectAll();
        }

        /// <summary>
        /// 把所有Selected的状态置为false
        /// </summary>
        public void SelectNoViews(string mDestID)
        {
            GetPage(mDestID)?.SelectNone();
        }


        /// <summary>
        /// 设置被选中的View集合
        /// </summary>
        /// <param name="mDestID"></param>
        /// <param name="mViewIDList"></param>
        public void SetSelectedViews2(string mDestID, List<string> mViewIDList)
        {
            GetPage(mDestID)?.SetSelectedViews(mViewIDList);
        }

        /// <summary>
        /// 移除选中的View集合
        /// </summary>
        /// <param name="mDestID"></param>
        public void RemoveSelectedViews2(string mDestID)
        {
            GetPage(mDestID)?.RemoveSelectedViews();
        }

        /// <summary>
        /// 移动选中的View集合
        /// </summary>
        /// <param name="mDestID"></param>
        /// <param name="mDeltX"></param>
        /// <param name="mDeltY"></param>
        public void MoveSelectedViews(string mDestID, int mDeltX, int mDeltY)
        {
            GetPage(mDestID)?.MoveSlectedViews(mDeltX, mDeltY);
        }

        /// <summary>
        /// 把一个View置顶
        /// </summary>
        /// <param name="mDestID"></param>
        /// <param name="mViewID"></param>
        public void BringViewToFront(string mDestID, string mViewID)
        {
            GetPage(mDestID)?.TopMost(mViewID, true);
        }

        /// <summary>
        /// 把一个View置底部
        /// </summary>
        public void SendViewToBack(string mDestID, string mViewID)
        {

            GetPage(mDestID)?.BottomMost(mViewID, true);
        }

        public void ClearPage(string mDestID)
        {
            GetPage(mDestID)?.Clear(true);//白板中所有的View都被移除。
        }
        /// <summary>
        /// 改变某一个点的View的大小
        /// </summary>
        /// <param name="mDestID"></param>
        /// <param name="mViewID"></param>
        /// <param name="mSinglePointIndex"></param>
        /// <param name="mEndPoint"></param>
        public void ResizeSinglePointView(string mDestID, string mViewID, int mSinglePointIndex, Point mEndPoint)
        {
            Page destPage = GetPage(mDestID);
            if (destPage == null)
            {
                return;
            }
            IView view = destPage.GetView(mViewID);
            Page page = GetPage(mDestID);
            if (page == null)
            {
                return;
            }
            page.ResizeView(new SinglePointResizeAction(view, mSinglePointIndex), mEndPoint, true);
        }

        /// <summary>
        /// 改变某一个点的矩形View的大小
        /// </summary>
        /// <param name="mDestID"></param>
        /// <param name="mViewID"></param>
        /// <param name="mRectHotPointPosition"></param>
        /// <param name="mEndPoint"></param>
        public void ResizeRectView(string mDestID, string mViewID, RectHotPointPosition mRectHotPointPosition, Point mEndPoint)
        {
            while (true)
            {
                Page destPage = GetPage(mDestID);
                if (destPage != null)
                {
                    IView view = destPage.GetView(mViewID);
                    BaseRectangleView rectView = view as BaseRectangleView;
                    if (rectView != null)
                    {
                        Page page = GetPage(mDestID);
                        page.ResizeView(new RectResizeAction(rectView, mRectHotPointPosition, SoltadexCursor.Default), mEndPoint, true);
                        break;
                    }
                }
                break;
            }
        }

        /// <summary>
        /// 在远端旋转一个View
        /// </summary>
        /// <param name="mDestID"></param>
        /// <param name="viewID"></param>
        /// <param name="mRotateAngle"></param>
        public void RotateView(string mDestID, string viewID, RotateAngle mRotateAngle)
        {
            Page destPage;
            while ((destPage = GetPage(mDestID)) != null)
            {
                destPage.RotateView(viewID, mRotateAngle, true);
                break;
            }
        }

        /// <summary>
        /// 将指定的图片View设为背景
        /// </summary>
        /// <param name="mDestID"></param>
        /// <param name="viewID"></param>
        internal void SetPictureAsBackImage(string mDestID, string viewID)
        {
            GetPage(mDestID)?.SetPictureViewAsBackImage(viewID, true);
        }

        /// <summary>
        /// 清除背景
        /// </summary>
        /// <param name="mDestID"></param>
        internal void ClearBackImage(string mDestID)
        {
            GetPage(mDestID)?.SetPictureViewAsBackImage(null, true);
        }

        /// <summary>
        /// 指定图片View作为白板背景，并通知web
        /// </summary>
        /// <param name="mDestID"></param>
        /// <param name="viewID"></param>
        public void SendPictureViewImage(string mDestID, string viewID)
        {
            string SoltadexImageBase64String = string.Empty;
            Page destPage = GetPage(mDestID);
            if (destPage != null)
            {
                IView view = destPage.GetView(viewID);
                PictureView pictureView = view as PictureView;
                if (pictureView != null)
                {
                    SoltadexImageBase64String = SaveImageToDesktop(pictureView.Image);
                }
            }

            SendBackgroundImage(SoltadexImageBase64String);
        }

        /// <summary>
        /// 指定ImageID作为白板背景
        /// </summary>
        /// <param name="mImageID"></param>
        public void SendSoltadexImage(string mImageID)
        {
            SoltadexImage image = RemoteSessionEngine.GetInstance().GetWhiteBoardImage(mImageID);
            string SoltadexImageBase64String = SaveImageToDesktop(image);
            SendBackgroundImage(SoltadexImageBase64String);
        }


        void SendBackgroundImage(string base64ImageString)
        {
            SendToWeb(135, base64ImageString);
        }

        /// <summary>
        /// 将图片保存到桌面，返回文件名；图片为空时返回空字符串。
        /// </summary>
        string SaveImageToDesktop(SoltadexImage image)
        {
            string base64StringImage = string.Empty;
            if (image != null)
            {
                DateTime now = DateTime.Now;
                string fileName = now.ToString("HH：mm : ss") + ".jpg";

                SOLTADEX.GlobalUtil.UiDispatcher.SaveImage(image, Path.Combine(
                      Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), fileName));
                base64StringImage = fileName;
            }
            else
            {
                logger.LogWithTime($"指定的背景图片在图片缓存中不存在。");
                base64StringImage = string.Empty;
            }

            return base64StringImage;
        }
        #endregion

        #region 课件
        /// <summary>
        /// 获取所有课件信息
        /// </summary>
        /// <param name="worksID"></param>
        /// <returns></returns>
        private AllCoursewareContract GetAllCourseware(string worksID)
        {
            AllCoursewareContract contract = new AllCoursewareContract { OwnerID = worksID };
            var worksModel = RemoteSessionEngine.GetInstance().GetWhiteBoardCurrentWork(worksID);
            var coursewareCollectionString = worksModel.GetTag(0);

            if (coursewareCollectionString != null)
            {
                contract.CurrentCourseware = new CurrentCoursewareFileInfo(worksModel.GetTag(1));

                Coursewares coursewareCollection = Coursewares.Deserialize(coursewareCollectionString);
                contract.Items = new List<CoursewareItem>(coursewareCollection.Items);
            }

            return contract;
        }
        #endregion


        #region 课件操作
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? Directory.GetCurrentDirectory() : baseFolder);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.Ordinal);
        }

        private CoursewarePresenter GetCoursewarePresenter(string destID)
        {
            DynamicWhiteBoardConnector connector = RemoteSessionEngine.GetInstance().GetWhiteBoardConnector(destID);

            WhiteBoardPanel builder = connector.Tag as WhiteBoardPanel;
            if (builder == null) return null;

            return builder.GetCoursewareWhiteBoard();
        }

        /// <summary>
        /// 上传课件文件。
        /// </summary>
        /// <param name="destID"></param>
        /// <param name="fileName"></param>
        private void UploadCourseware(string destID, string fileName)
        {
            var presenter = GetCoursewarePresenter(destID);
            if (presenter != null)
            {
                presenter.UploadFile(fileName);
            }
        }

        /// <summary>
        /// 打开课件文件。
        /// </summary>
        /// <param name="destID"></param>
        /// <param name="fileName"></param>
        private void OpenCourseware(string destID, string fileName)
        {
            var presenter = GetCoursewarePresenter(destID);

            if (presenter != null)
            {
                presenter.OpenFile(fileName);
            }
        }

        /// <summary>
        /// 报告不支持的课件文件。
        /// </summary>
        /// <param name="destID"></param>
        /// <param name="fileName"></param>
        private void ReportUnsupportedCourseware(string destID, string fileName)
        {
            var presenter = GetCoursewarePresenter(destID);
            if (presenter != null)
            {
                presenter.ReportUnsupportedFile(fileName);
            }
        }

        /// <summary>
        /// 保存当前课件信息。
        /// </summary>
        /// <param name="destID"></param>
        /// <param name="fileName"></param>
        private void SaveCurrentCourseware(string destID, string fileName)
        {
            CoursewarePresenter presenter = GetCoursewarePresenter(destID);
            if (presenter != null)
            {
                presenter.SaveCurrentFileInfo(fileName);
            }
        }
        #endregion
        #endregion

        #region 推送给web的消息
        /// <summary>
        /// 发送自定义消息
        /// </summary>
        /// <param name="targetUserID"></param>
        /// <param name="msgType"></param>
        /// <param name="value"></param>
        private void SendCustomMessage(string targetUserID, int msgType, byte[] value, string tag)
        {
            SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().SendCustomizedMessage(targetUserID, msgType, value, tag);
        }

        /// <summary>
        /// 另一个客户端发来的消息，通知Web端。
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="msgType"></param>
        /// <param name="value"></param>
        /// <param name="tag"></param>
        private void OnCustomizedMessageReceived(string userID, int msgType, byte[] value, string tag)
        {
            string valueAsString;
            if(value !=null)
            {
                valueAsString = Convert.ToBase64String(value);
            }
            else
            {
                valueAsString = string.Empty;
            }
            CustomMessageContract contract = new CustomMessageContract(userID, msgType, valueAsString, tag);
            messageSender.SendContract(clientEndPoint, 10, contract);
        }
        #endregion

    }
}
