/*
 * Hosts a meeting room, with the video area on the left and the text chat on the right, both
 * driven by the multimedia manager from login. The constructor subscribes to customized messages
 * and disconnects, joins the room's chat group, asks for the group extension and watches members
 * joining and leaving. Each customized message is moved to the UI thread and kept only if its tag
 * starts with this room id. It is then routed by chat type to the chat panel or video panel, and
 * the group-extension reply is what initializes the video container. Closing the window disposes
 * the manager and ends the process.
 */
using CPF;
using CPF.Controls;
using Newtonsoft.Json;
using SOLTADEX.Contracts;
using SOLTADEX.Cpf;
using SOLTADEX.Passive;
using SOLTADEX.Passive.MultiChat;
using SOLTADEX.Tools;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using GALREDEX.LinuxCore;
using System.Drawing;

namespace GALREDEX.ClientLinux
{
    public class MainWindow : Window
    {
        /// <summary>
        /// Owned here from login onward: MainWindow_Closed disposes it.
        /// </summary>
        IMultimediaManager multimediaManager;
        /// <summary>
        /// Used both as the chat group id and as the tag prefix that filters incoming customized
        /// messages.
        /// </summary>
        string roomId;

        TextChatContainer textChatContainer1;
        MultiVideoChatContainer multiVideoChatContainer1;
        IChatGroup chatGroup;

        protected override void InitializeComponent()
        {
            this.LoadStyleFile("res://GALREDEX.ClientLinux/Stylesheet1.css");
            this.Title = "OVCS视频会议系统2023";
            this.Background = CPF.Drawing.Color.White;

            this.Height = 712;
            this.Width = 1188;
            this.MinHeight = 712;
            this.MinWidth = 1188;

            this.CanResize = true;
            this.Children.Add(
                new WindowFrame(this,
                    new Panel()
                    {
                        Size = SizeField.Fill,
                        MarginTop = 0,
                        MarginLeft = 0,
                        MarginBottom = 0,
                        MarginRight = 0,
                        Children =
                        {
                    this.Children.Add(
                        new Grid()
                        {
                            MarginTop = 0,
                            MarginLeft = 0,
                            MarginBottom = 0,
                            MarginRight = 0,
                            Size = SizeField.Fill,
                            ClipToBounds = true,

                            ColumnDefinitions =
                            {
                                new ColumnDefinition(){Width=GridLength.Star},
                                new ColumnDefinition(){Width=GridLength.Auto}
                            },
                            Children =
                            {
                                new MultiVideoChatContainer()    //视频播放
                                {
                                    MarginTop = 0,
                                    MarginLeft=0,
                                    MarginBottom=0,

                                    Name="multiVideoChatContainer1",
                                    PresenterFor=this,//必须是这种语法，否则将不能刷新
                                    Attacheds = { { Grid.ColumnIndex, 0 } }
                                    },
                                new TextChatContainer()   //聊天面板
                                {
                                    MarginTop = 0,
                                    MarginRight=0,
                                     MarginBottom=0,
                                   Name="textChatContainer1",
                                  PresenterFor=this,//必须是这种语法，否则将不能刷新
                                    Attacheds = { { Grid.ColumnIndex, 1 } }
                                    },
                            }
                        })
                        }
                    }) { MaximizeBox = true, MinimizeBox = true, ShadowBlur = 0 });

            if (!DesignMode)
                SetComponent();
        }



        private void SetComponent()
        {
            // After finding both containers, video output is turned on and audio output off, the
            // chat panel is bound to the room, and a welcome line naming the current user is
            // added.
            textChatContainer1 = this.FindPresenterByName<TextChatContainer>("textChatContainer1");
            //窗体加载时显示欢迎信息
            multiVideoChatContainer1 = this.FindPresenterByName<MultiVideoChatContainer>("multiVideoChatContainer1");

            try
            {
                this.multimediaManager.OutputVideo = true;
                this.multimediaManager.OutputAudio = false;
                this.multimediaManager.Mute = false;
                textChatContainer1.Initialize(roomId, this.multimediaManager);
                textChatContainer1.AddSystemMessage(String.Format("欢迎{0}进入会议", multimediaManager.CurrentUserID));
            }
            catch (Exception ex)
            {
                CPF.Controls.MessageBox.Show(ex.Message + "-" + ex.StackTrace);

            }
        }

      
        #region 构造函数
        /// <summary>
        /// Set before any close started from this side, so MultimediaManager_ConnectionInterrupted
        /// returns without showing the dropped-connection message.
        /// </summary>
        bool isActiveDisconnect = false;//主动断线
        /// <summary>
        /// Keeps the previous window state so the resize after leaving full screen is still noticed
        /// in OnPropertyChanged.
        /// </summary>
        WindowState lastWindowState = WindowState.Normal;
        public MainWindow(string _roomId, IMultimediaManager _multimediaManager)
        {
            try
            {
                this.roomId = _roomId;
                this.multimediaManager = _multimediaManager;

                // Subscribed before GetGroupExtension sends its request, so a reply that comes
                // back at once still reaches the handler.
                this.multimediaManager.CustomizedMessageReceived += new ESBasic.CbGeneric<string, int, byte[], string>(MultimediaManager_CustomizedMessageReceived);

                this.multimediaManager.ConnectionInterrupted += new ESBasic.CbGeneric<System.Net.IPEndPoint>(MultimediaManager_ConnectionInterrupted);

                this.chatGroup = this.multimediaManager.ChatGroupEntrance.Join(ChatType.TextualAndVideo, roomId);
                // The reply comes back as a RequestGroupExtension message and is passed to
                // HandleGroupExtension.
                GetGroupExtension();//获取群扩展，如public desktop

                this.chatGroup.SomeoneJoin += new ESBasic.CbGeneric<IChatUnit>(chatGroup_SomeoneJoin);
                this.chatGroup.SomeoneExit += new ESBasic.CbGeneric<string>(chatGroup_SomeoneExit);

                this.Closed += new EventHandler(MainWindow_Closed);
            }
            catch (Exception ex)
            {
                CPF.Controls.MessageBox.Show(ex.Message + "-" + ex.StackTrace);
            }
        }

        private void chatGroup_SomeoneExit(string memberID)
        {
            string msg = String.Format("{0}退出会议", memberID);
            this.textChatContainer1.AddSystemMessage(msg);

            // If the member who left was sharing a desktop, the shared desktop and whiteboard are
            // cleared.
            if (multiVideoChatContainer1.ShareDeskId == memberID)
                multiVideoChatContainer1.ClearDesktopAndWhiteBoard(true);
        }

        private void chatGroup_SomeoneJoin(IChatUnit unit)
        {
            string msg = String.Format("{0}加入会议", unit.MemberID);
            this.textChatContainer1.AddSystemMessage(msg);
        }

        private void MultimediaManager_CustomizedMessageReceived(string destID, int chatType, byte[] data, string tag)
        {

            // Every branch touches UI controls, so the work runs through ActionOnUI.
            SOLTADEX.Cpf.UiSafeInvoker.ActionOnUI(new ESBasic.CbGeneric(() =>
            {
                try
                {
                        // The tag is read as room id, then '-', then a member id: for "R001-aa03",
                        // temp[0] is "R001" and temp[1] is "aa03". Messages for other rooms are
                        // ignored.
                        string[] temp = tag.Split("-");
                        if (temp[0] == roomId) //如果是同一会议的
                        {
                            //文字消息
                            if (chatType == (int)CustomizedChatType.TextMsg)
                            {
                                textChatContainer1.InsertMsg2ChatRoom(chatType, data);
                            }
                            if (chatType == (int)CustomizedChatType.RequestDesktop)
                            {

                                // Only the first byte of data is read: nonzero opens the sender's
                                // desktop view, zero closes it.
                                bool reqShare = BitConverter.ToBoolean(data, 0);
                                if (reqShare)
                                {
                                    multiVideoChatContainer1.OpenRemotingDesktop(temp[1]);
                                }
                                else
                                {
                                    multiVideoChatContainer1.CloseRemotingDesktop();
                                }

                            }
                            if (chatType == (int)CustomizedChatType.RequestWhiteBoard)
                            {

                                bool reqShare = BitConverter.ToBoolean(data, 0);
                                if (reqShare)
                                {
                                    // The whiteboard is opened by room id, not by the sender's id.
                                    multiVideoChatContainer1.OpenRemotingWhiteBoard(roomId);
                                }
                                else
                                {
                                    multiVideoChatContainer1.CloseRemotingWhiteBoard();
                                }

                            }


                            if (chatType == (int)CustomizedChatType.RequestGroupExtension)
                            {
                                // The payload is UTF-8 JSON for a GroupExtension.
                                string extensionJson = System.Text.Encoding.UTF8.GetString(data);
                                GroupExtension extension = JsonConvert.DeserializeObject<GroupExtension>(extensionJson);
                                HandleGroupExtension(extension);
                            }
                            if (chatType == (int)CustomizedChatType.CameraIndexChanged)
                            {
                                CameraDeviceChanged(temp[1]);
                            }
                        }
                }
                catch (Exception ex)
                {

                    MessageBox.Show(ex.Message + " - " + ex.StackTrace);

                }
            }));
        }

        private void CameraDeviceChanged(string destID)
        {
            this.multiVideoChatContainer1.CameraIndexChange(destID);
        }
        private void HandleGroupExtension(GroupExtension extension)
        {
            multiVideoChatContainer1.Initialize(this.multimediaManager, roomId, extension, this);
        }
        private void MultimediaManager_ConnectionInterrupted(System.Net.IPEndPoint obj)
        {
            // An unexpected drop shows a message and closes the window, which in turn disposes the
            // manager and exits.
            SOLTADEX.Cpf.UiSafeInvoker.ActionOnUI(new ESBasic.CbGeneric(() =>
            {
                if (isActiveDisconnect)
                    return;

                MessageBox.Show(String.Format("您已掉线！"));
                this.Close();
            }));
        }

        #endregion
        #region 窗体相关事件
        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        protected override void OnPropertyChanged(string propertyName, object oldValue, object newValue, PropertyMetadataAttribute propertyMetadata)
        {
            base.OnPropertyChanged(propertyName, oldValue, newValue, propertyMetadata);
            // Example: going from FullScreen to Normal stores FullScreen here, so the next
            // ActualSize change still calls SetUserControl_SizeChanged and then records Normal.
            if (propertyName.Contains("WindowState"))
                lastWindowState = (CPF.Controls.WindowState)oldValue;
            if (propertyName.Contains("ActualSize"))
            {
                if (this.WindowState == WindowState.FullScreen ||
                    lastWindowState == WindowState.FullScreen)
                {
                    this.multiVideoChatContainer1.SetUserControl_SizeChanged();
                    lastWindowState = this.WindowState;
                }
            }
        }
        #endregion
        private void GetGroupExtension()
        {
            // Sent with no destination and no data, using the room id as the tag; the answer
            // arrives through MultimediaManager_CustomizedMessageReceived.
            this.multimediaManager.SendCustomizedMessage(null, (int)CustomizedChatType.RequestGroupExtension, null, roomId);
        }
        private void Engine_ConnectionInterrupted()
        {
        }

        private void BasicOutter_BeingPushedOut()
        {
            SOLTADEX.Cpf.UiSafeInvoker.ActionOnUI(new ESBasic.CbGeneric(() =>
            {
                // The flag is set before Close, so the disconnect that follows does not also show
                // the dropped-connection message.
                isActiveDisconnect = true;
                MessageBox.Show(String.Format("您已在其他地方登录！"), "提示", this);
                this.Close();
            }));
        }

        #region 关闭窗体
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // The flag is set before Dispose, so a ConnectionInterrupted raised while disposing
            // returns early.
            isActiveDisconnect = true;
            this.multimediaManager.Dispose();

            Process.GetCurrentProcess().Kill();
            Environment.Exit(0);
        }
        #endregion

        internal void SendCameraIndexChange()
        {
            // Sends the notice only when the local camera's connect result is something other than
            // None. It then tells the room and refreshes the local user's own view through
            // CameraDeviceChanged.
            if (multiVideoChatContainer1.myselfPanel.CameraConnectResult != SOLTADEX.Passive.CameraConnectResult.None)//摄像头正常
            {
                this.multimediaManager.SendCustomizedMessage(null, (int)CustomizedChatType.CameraIndexChanged, null, roomId);
                CameraDeviceChanged(this.multimediaManager.CurrentUserID);
            }
        }

    }
}
