/*
 * Shows one chat member's camera video under a header bar with the member ID, a disconnect reason,
 * the video size, a microphone icon and a decibel bar. Initialize binds the tile to an IChatUnit:
 * it subscribes to the microphone and camera connector events, connects the microphone only for
 * other members, attaches cameraPanel1 as the camera viewer and begins the camera connect.
 * Connector callbacks run on the UI thread through UiSafeInvoker.ActionOnUI. They record results
 * in cameraConnectResult and connectMicResult, update the header, and mirror mic and camera state
 * onto the videoHidePanel of the VideoAllPanel kept in chatUnit.Tag. They also raise ChangeState,
 * VideoByCount, CameraStateChange and VideoConnect so a container can track the tile, with
 * VideoByCount carrying a delta of +1, -1 or 0.
 */
using System;
using CPF;
using CPF.Controls;
using SOLTADEX.Passive;
using SOLTADEX.Passive.Video;
using CPF.Drawing;
using CPF.Design;
using CPF.Input;
using SOLTADEX.Passive.MultiChat;
using SOLTADEX.Passive.Audio;
using SOLTADEX.Cpf;
using System.Drawing;

namespace GALREDEX.ClientLinux
{
    [DesignerLoadStyle("res://GALREDEX.ClientLinux/Resource/Stylesheet1.css")]
    public class VideoPanel : Control
    {
        /// <summary>
        /// Makes InitializeComponent build the visual tree once, even if it is called again after
        /// the constructor.
        /// </summary>
        private bool isInit;
        #region CPF
        /// <summary>
        /// Row 0 is the 25-pixel header with five columns, and row 1 holds the camera panel, which
        /// fills the rest; every element marked PresenterFor = this is looked up by name in
        /// SetComponent.
        /// </summary>
        protected override void InitializeComponent()
        {
            if (isInit)
                return;
            else
                isInit = true;
            MarginLeft = 2;
            MarginRight = 2;
            MarginBottom = 2;
            Height = 268;
            Width = 432;
            Children.Add(new Grid()
                {
                    Size = CPF.SizeField.Fill,                    
                    RowDefinitions = { 
                    new RowDefinition(){Height = GridLength.Auto},
                    new RowDefinition(){Height = GridLength.Star},
                    },
                    Children ={
                    new Grid(){
                        MarginLeft = 0,
                        MarginBottom = 0,
                        Background = "#303030",
                        Width = "100%",
                        Height = 25,
                        ColumnDefinitions = {
                            new ColumnDefinition(){Width = CPF.Controls.GridLength.Star},
                            new ColumnDefinition(){Width = CPF.Controls.GridLength.Auto},
                            new ColumnDefinition(){Width = CPF.Controls.GridLength.Auto},
                            new ColumnDefinition(){Width = CPF.Controls.GridLength.Auto},
                            new ColumnDefinition(){Width = 70}},
                        Children ={
                        new TextBlock{
                            MarginLeft=10,MarginTop=3,MarginBottom=3, Text="aa02",
                            Foreground =CPF.Drawing.Color.White, FontSize = 15f,
                            Name = "toolStrip1", PresenterFor = this,
                            Attacheds ={
                            {
                                CPF.Controls.Grid.ColumnIndex, 0 
                            }}},
                        new TextBlock{
                            Visibility = Visibility.Visible,
                            MarginRight=10,
                            MarginTop=3,
                            MarginBottom=3,
                            Text = "",
                            Foreground = CPF.Drawing.Color.Red, 
                            FontSize = 12f,
                             Name = "disConnectReason", PresenterFor = this,
                            Attacheds ={
                            {
                                CPF.Controls.Grid.ColumnIndex, 1 
                            }}},
                        new TextBlock{
                            MarginRight=10,MarginTop=3,MarginBottom=3, 
                            Text = "640*480",
                            Foreground = CPF.Drawing.Color.White, 
                            FontSize = 12f,
                            Name = "videoSizeShow", PresenterFor = this,
                            Attacheds ={
                            {
                                CPF.Controls.Grid.ColumnIndex, 2 
                            }}},
                        new Picture{
                            MarginRight=3,MarginTop=3,MarginBottom=3, 
                            Name = "pictureBox_Mic", PresenterFor = this,
                            Source = "res://GALREDEX.ClientLinux/Resources/micNor.png",
                            Stretch = Stretch.UniformToFill,
                            Height = 20, Width = 20,
                            Attacheds ={
                            {
                                CPF.Controls.Grid.ColumnIndex, 3 
                            }}},
                        new ProgressBar{Name = "decibelProgress", PresenterFor = this,
                            CornerRadius =  "0,0,0,0",
                            MarginLeft = 7 ,MarginRight = 10,
                            Height = 7,Maximum = 100,
                            Attacheds=
                    {{
                        CPF.Controls.Grid.ColumnIndex, 4 
                    }},
                        }},
                        Attacheds ={
                        {
                            CPF.Controls.Grid.RowIndex, 0 
                        }}},
                  
                   new Grid()
                   {
                       MarginTop = 0,MarginLeft = 0,
                       MarginRight = 0,MarginBottom = 0,
                       Attacheds ={
                        {
                            CPF.Controls.Grid.RowIndex, 1 
                        }},
                       Children = {
                       new CameraPanel{
                            Size = CPF.SizeField.Fill,
                            MarginTop = 0,MarginLeft = 0,
                            MarginRight = 0,MarginBottom = 0,
                            Name = "cameraPanel1",
                            Background = "#222", PresenterFor = this,ClipToBounds = true
                        }},
                    },
                }}
            );
            


            if (!DesignMode) SetComponent();
        }

        public CameraPanel CameraPanel1
        {
            get { return cameraPanel1; }
        }
        public IChatUnit ChatUnit
        {
            get { return chatUnit; }
        }
        /// <summary>
        /// Gives null before Initialize has set chatUnit.
        /// </summary>
        public string MemberID
        {
            get
            {
                if (chatUnit == null)
                    return null;
                return chatUnit.MemberID;
            }
        }
        /// <summary>
        /// Has no null check, unlike MemberID, so it may only be read after Initialize.
        /// </summary>
        public DynamicCameraConnector DynamicCameraConnector
        {
            get
            {
                return chatUnit.DynamicCameraConnector;
            }
        }
        #endregion
        private CameraPanel cameraPanel1;
        private Picture pictureBox_Mic;
        private ProgressBar decibelProgress;
        private TextBlock toolStrip1;
        private TextBlock videoSizeShow;
        private TextBlock disConnectReason;

        /// <summary>
        /// Is true on the local member's tile, which skips the mic connect, hides the video size
        /// and takes the other branches of ShowCameraState and ShowMicState.
        /// </summary>
        private bool isMySelf = false;

        private IChatUnit chatUnit;

        public event ESBasic.CbGeneric<bool, IChatUnit> CameraStateChange;//bool是cameraOutput
        /// <summary>
        /// ChangeState(string memberID, string state)
        /// </summary>
        public event ESBasic.CbGeneric<string, string> ChangeState; //state：开启摄像头，关闭摄像头，开启麦克风，关闭麦克风
        /// <summary>
        /// VideoByCount(int count)
        /// </summary>
        public event ESBasic.CbGeneric<int> VideoByCount;//count:int 增加元素次数
        /// <summary>
        /// VideoConnect(IChatUnit chatUnit)
        /// </summary>
        public event ESBasic.CbGeneric<IChatUnit> VideoConnect;

        /// <summary>
        /// Builds the children at once, so the element fields are filled before Initialize can use
        /// them; in design mode they stay null.
        /// </summary>
        public VideoPanel()
        {
            InitializeComponent();
        }
        private void SetComponent()
        {
            cameraPanel1 = FindPresenterByName<CameraPanel>("cameraPanel1");//显示人脸的
            pictureBox_Mic = FindPresenterByName<CPF.Controls.Picture>("pictureBox_Mic");
            toolStrip1 = FindPresenterByName<TextBlock>("toolStrip1");
            decibelProgress = FindPresenterByName<ProgressBar>("decibelProgress");
            videoSizeShow = FindPresenterByName<TextBlock>("videoSizeShow");
            disConnectReason = FindPresenterByName<TextBlock>("disConnectReason");
        }
        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        /// <summary>
        /// 视频控件初始化
        /// </summary>
        public void Initialize(IChatUnit unit, bool myself)
        {
            // Any exception while binding is shown in a message box instead of being thrown;
            // handlers subscribed before the failure stay subscribed.
            try
            {
                chatUnit = unit;
                isMySelf = myself;

                toolStrip1.Text = chatUnit.MemberID;
                chatUnit.MicrophoneConnector.ConnectEnded += new ESBasic.CbGeneric<string, SOLTADEX.Passive.ConnectResult>(MicrophoneConnector_ConnectEnded);
                chatUnit.MicrophoneConnector.OwnerOutputChanged += new ESBasic.CbGeneric<string>(MicrophoneConnector_OwnerOutputChanged);

                // The microphone of the local member is never connected; ShowMicState shows the
                // local member's mic by the state it is given.
                if (!isMySelf)
                {
                    chatUnit.MicrophoneConnector.BeginConnect(unit.MemberID);
                }
                if (isMySelf)
                {
                    videoSizeShow.Visibility = Visibility.Collapsed;
                }

                // The viewer and the draw mode are set before BeginConnect below, so the connect
                // starts with cameraPanel1 already attached.
                chatUnit.DynamicCameraConnector.SetViewer(cameraPanel1);
                chatUnit.DynamicCameraConnector.VideoDrawMode = SOLTADEX.Passive.VideoDrawMode.DrawBigScreen;
                chatUnit.DynamicCameraConnector.ConnectEnded += new ESBasic.CbGeneric<string, SOLTADEX.Passive.ConnectResult>(DynamicCameraConnector_ConnectEnded);
                chatUnit.DynamicCameraConnector.OwnerOutputChanged += new ESBasic.CbGeneric<string>(DynamicCameraConnector_OwnerOutputChanged);
                chatUnit.DynamicCameraConnector.Disconnected += new ESBasic.CbGeneric<string, ConnectorDisconnectedType>(DynamicCameraConnector_Disconnected);
                chatUnit.DynamicCameraConnector.OwnerVideoSizeChanged += new ESBasic.CbGeneric<string, System.Drawing.Size>(DynamicCameraConnector_OwnerVideoSizeChanged);

                // The result arrives later in DynamicCameraConnector_ConnectEnded, which also
                // records it for ShowCameraState and CameraIndexChange.
                chatUnit.DynamicCameraConnector.BeginConnect(unit.MemberID);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// The size label changes only when the event belongs to this tile's member.
        /// </summary>
        void DynamicCameraConnector_OwnerVideoSizeChanged(string ownerID, System.Drawing.Size size)
        {
            UiSafeInvoker.ActionOnUI(() =>
            {
                if (ownerID == chatUnit.MemberID)
                {
                    videoSizeShow.Text = string.Format("{0}*{1}", size.Width, size.Height);
                }
            }
                 );
        }

        /// <summary>
        /// Reports the drop to the container with a -1 delta and shows the disconnect type's name
        /// in red; ShowCameraState hides the label again once camera output is on.
        /// </summary>
        private void DynamicCameraConnector_Disconnected(string ownerID, ConnectorDisconnectedType disconnectedType)
        {
            UiSafeInvoker.ActionOnUI(() =>
            {
                ChangeState?.Invoke(ownerID, "摄像头连接断开");
                VideoByCount?.Invoke(-1);

                disConnectReason.Visibility = Visibility.Visible;
                disConnectReason.Text = disconnectedType.ToString();


            }
             );
        }
        #region Camear Mic Event
        /// <summary>
        /// The delta follows the new output state: +1 when the owner turns the camera on, -1 when
        /// it is turned off.
        /// </summary>
        void DynamicCameraConnector_OwnerOutputChanged(string ownerID)
        {
            UiSafeInvoker.ActionOnUI(() =>
            {
                ShowCameraState(ownerID, chatUnit.DynamicCameraConnector.OwnerOutput);
                CameraStateChange?.Invoke(chatUnit.DynamicCameraConnector.OwnerOutput, chatUnit);
                VideoByCount?.Invoke(chatUnit.DynamicCameraConnector.OwnerOutput ? 1 : -1);
            }
               );
        }
        public SOLTADEX.Passive.ConnectResult CameraConnectResult { get { return this.cameraConnectResult; } }
        /// <summary>
        /// Both results start as None, which is not Success, until the matching ConnectEnded
        /// handler stores the real value.
        /// </summary>
        private SOLTADEX.Passive.ConnectResult cameraConnectResult = SOLTADEX.Passive.CameraConnectResult.None;
        private SOLTADEX.Passive.ConnectResult connectMicResult = SOLTADEX.Passive.CameraConnectResult.None;

        void DynamicCameraConnector_ConnectEnded(string ownerID, SOLTADEX.Passive.ConnectResult res)
        {
            UiSafeInvoker.ActionOnUI(() =>
            {
                if (res == SOLTADEX.Passive.ConnectResult.Success)
                {
                    // Owners on iPhone or iPad machine types are drawn in small-screen mode
                    // instead of the big-screen mode set in Initialize.
                    if (chatUnit.DynamicCameraConnector.OwnerMachineType == MachineType.IphoneVC || chatUnit.DynamicCameraConnector.OwnerMachineType == MachineType.IpadVC)
                    {
                        chatUnit.DynamicCameraConnector.VideoDrawMode = SOLTADEX.Passive.VideoDrawMode.DrawSmallScreen;
                    }

                    videoSizeShow.Text = string.Format("{0}*{1}", chatUnit.DynamicCameraConnector.VideoSize.Width, chatUnit.DynamicCameraConnector.VideoSize.Height);
                    // A successful connect counts one live tile only when the owner's camera is on;
                    // with it off nothing was counted, so nothing is taken away.
                    VideoByCount?.Invoke(chatUnit.DynamicCameraConnector.OwnerOutput ? 1 : 0);
                    VideoConnect?.Invoke(chatUnit);
                }
                else
                {
                    // A failed connect shows no video and was never counted.
                    VideoByCount?.Invoke(0);
                }

                // Stored before ShowCameraState, which does nothing unless this value is Success.
                cameraConnectResult = res;

                ShowCameraState(ownerID, chatUnit.DynamicCameraConnector.OwnerOutput);
            }
                 );
        }
        /// <summary>
        /// Works only after a successful camera connect; for other members it reports the camera
        /// state text, passes the visibility to the hidden panel and clears the red disconnect
        /// label when output is on.
        /// </summary>
        private void ShowCameraState(string ownerID, bool isCameraOutput)
        {
            if (cameraConnectResult != SOLTADEX.Passive.ConnectResult.Success)
                return;

            if (!isMySelf)
            {
                ChangeState?.Invoke(ownerID, isCameraOutput ? "开启摄像头" : "关闭摄像头");
                // The Tag is read as a nullable VideoAllPanel, and .Value then takes its
                // videoHidePanel.
                if (chatUnit.Tag != null)
                {
                    (chatUnit.Tag as MultiVideoChatContainer.VideoAllPanel?).Value.videoHidePanel.cameraVisibilityChange(isCameraOutput);
                }

                if (isCameraOutput)
                {
                    disConnectReason.Visibility = Visibility.Collapsed;
                }
            }

            if (!chatUnit.DynamicCameraConnector.OwnerOutput)
                return;
        }
        /// <summary>
        /// When the owner's mic turns off, the decibel bars on this tile and on the hidden panel
        /// both drop to zero.
        /// </summary>
        void MicrophoneConnector_OwnerOutputChanged(string ownerID)
        {
            UiSafeInvoker.ActionOnUI(() =>
            {
                ShowMicState(ownerID, chatUnit.MicrophoneConnector.OwnerOutput);
                if (!chatUnit.MicrophoneConnector.OwnerOutput)
                {
                    SpeakerDecibelChange(null);
                    (chatUnit.Tag as MultiVideoChatContainer.VideoAllPanel?)?.videoHidePanel.SpeakerDecibelDownChange(null);
                }
            }
            );
        }

        void MicrophoneConnector_ConnectEnded(string ownerID, SOLTADEX.Passive.ConnectResult res)
        {
            UiSafeInvoker.ActionOnUI(() =>
            {
                // Stored before ShowMicState, which chooses its branch from this value.
                connectMicResult = res;

                ShowMicState(ownerID, chatUnit.MicrophoneConnector.OwnerOutput);
            }
                 );
        }
        public void ShowMicState(string ownerID, bool isMicOutput)
        {
            // On another member's tile, any result other than Success, including the default before
            // ConnectEnded arrives, shows the "mic useless" image on this tile and on the hidden panel.
            if (!isMySelf && connectMicResult != SOLTADEX.Passive.ConnectResult.Success)
            {
                pictureBox_Mic.Visibility = Visibility.Visible;
                pictureBox_Mic.ToolTip = "主人麦克风无效";
                pictureBox_Mic.Source = Tools.ResourceManager.Singleton.MicUselessImage;
                if (chatUnit.Tag != null)
                {
                    ((chatUnit.Tag as MultiVideoChatContainer.VideoAllPanel?)).Value.videoHidePanel.PictureBox_Mic.Visibility = Visibility.Visible;
                    ((chatUnit.Tag as MultiVideoChatContainer.VideoAllPanel?)).Value.videoHidePanel.PictureBox_Mic.ToolTip = "主人麦克风无效";
                    ((chatUnit.Tag as MultiVideoChatContainer.VideoAllPanel?)).Value.videoHidePanel.PictureBox_Mic.Source = Tools.ResourceManager.Singleton.MicUselessImage;
                }
            }
            else
            {
                // For example, with isMicOutput true both icons show the enabled image with the
                // "mic on" tooltip, and with it false they show the disabled image.
                pictureBox_Mic.ToolTip = isMicOutput ? "主人麦克风开启" : "主人麦克风关闭";
                pictureBox_Mic.Source = isMicOutput ? Tools.ResourceManager.Singleton.MicEnableImage : Tools.ResourceManager.Singleton.MicDisableImage;
                if (chatUnit.Tag != null)
                {
                    (chatUnit.Tag as MultiVideoChatContainer.VideoAllPanel?).Value.videoHidePanel.PictureBox_Mic.ToolTip = isMicOutput ? "主人麦克风开启" : "主人麦克风关闭";
                    (chatUnit.Tag as MultiVideoChatContainer.VideoAllPanel?).Value.videoHidePanel.PictureBox_Mic.Source = isMicOutput ? Tools.ResourceManager.Singleton.MicEnableImage : Tools.ResourceManager.Singleton.MicDisableImage;
                }
                // On the local tile, turning the mic off also clears both decibel bars.
                if (!isMicOutput && isMySelf)
                {
                    //清空
                    SpeakerDecibelChange(null);
                    if (chatUnit.Tag != null)
                    {
                        (chatUnit.Tag as MultiVideoChatContainer.VideoAllPanel?).Value.videoHidePanel.SpeakerDecibelDownChange(null);
                    }
                }
                // State text is raised only for other members, as in ShowCameraState.
                if (!isMySelf)
                {
                    ChangeState?.Invoke(ownerID, isMicOutput ? "开启麦克风" : "关闭麦克风");
                }

            }
        }
        #endregion
        /// <summary>
        /// 主人的声音大小事件
        /// </summary>
        /// <param name="userdecibel"></param>
        public void SpeakerDecibelChange(UserDecibel userdecibel)
        {
            // A null value means silence and sets the bar to 0; the bar's Maximum is 100.
            this.decibelProgress.Value = userdecibel == null ? 0 : userdecibel.Decibel;
        }
        /// <summary>
        /// 视频显示，摄像头接口/顺序变更事件的处理
        /// </summary>
        internal void CameraIndexChange()
        {
            // Tries the camera connect again only if the last result was not Success, which
            // includes the None value held before any result has arrived.
            if (this.cameraConnectResult != SOLTADEX.Passive.ConnectResult.Success)
            {
                chatUnit.DynamicCameraConnector.BeginConnect(chatUnit.MemberID);
            }
        }
    }
}
