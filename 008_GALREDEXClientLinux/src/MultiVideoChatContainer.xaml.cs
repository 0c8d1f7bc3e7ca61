/*
 * Runs one client's side of a multi-party video chat: a grid of large member video panels, a
 * scrolling strip of compact panels, toolbar toggles for the local camera, speaker, microphone,
 * desktop sharing and whiteboard, and a status bar. InitializeComponent builds the tree,
 * SetComponent binds the named elements to fields, and Initialize must then be called to join the
 * group and lay out every member. Each member gets a VideoPanel and VideoHidePanel pair stored in
 * its IChatUnit.Tag, and group, panel and voice events move those panels between grid and strip
 * and re-size the grid. Desktop and whiteboard state is shared with the rest of the client through
 * the GroupExtension object, and callbacks from the chat layer are marshalled onto the UI thread
 * through UiSafeInvoker.ActionOnUI.
 */
using CPF;
using CPF.Controls;
using CPF.Design;
using CPF.Drawing;
using SOLTADEX.Contracts;
using SOLTADEX.Cpf;
using SOLTADEX.Passive;
using SOLTADEX.Passive.Audio;
using SOLTADEX.Passive.MultiChat;
using System;
using System.Collections.Generic;
using ESBasic;
using GALREDEX.ClientLinux.Tools;
using GALREDEX.LinuxCore;

namespace GALREDEX.ClientLinux
{
    /// <summary>
    /// The designer applies this stylesheet resource when it shows the control.
    /// </summary>
    [DesignerLoadStyle("res://GALREDEX.ClientLinux/Resource/Stylesheet1.css")]
    public class MultiVideoChatContainer : Control
    {
        /// <summary>
        /// These element fields stay null until SetComponent looks them up by name, which happens
        /// only outside design mode.
        /// </summary>
        private Grid topNav;
        private Label skinLabel_userID;
        private Picture skinCheckBox_camera;
        private Picture skinCheckBox_speaker;
        private Picture skinCheckBox_mic;
        private Picture skinCheckBox_desk;
        private Picture skinCheckBox_whilebord;
        private Picture deskTopFullScreen;
        private Grid GridWhiteBoard;
        private TextBlock myselfId;
        /// <summary>
        /// Starts 888 wide in the layout, but the PropertyChanged handler resets its width to the
        /// control's actual width.
        /// </summary>
        private ScrollViewer scroll_bottom;
        private TextBlock userDeviceState;
        private Border VideoBtn;
        private Border whiteBoardBtn;
        /// <summary>
        /// Its FlowLayoutPanel holds the large VideoPanel grid, and its videoPanelSizeChange event
        /// drives VideoSizeChange.
        /// </summary>
        private AutoScaleContainer cameraViewbox;
        private Label skinLabel_totalNum;
        /// <summary>
        /// The compact strip for members outside the grid; entries are always inserted at index 0,
        /// so the newest sits first.
        /// </summary>
        private WrapPanel flowLayoutPanel2;
        private TextBlock deskTop_myself;

        private string loginId;
        private string groupId;
        /// <summary>
        /// Shared group state: DesktopSharedUserID and IsModeratorWhiteBoardNow are both read and
        /// written by the handlers below, and ModeratorID decides host-only behaviour.
        /// </summary>
        private GroupExtension groupExtension;
        private MainWindow mainWindow;
        /// <summary>
        /// Set by desktopConnect and closed and cleared when the local share stops, when a remote
        /// share ends, or through ClearDesktopAndWhiteBoard.
        /// </summary>
        private BigDesktop bigDeskTopWindow;

        //------白板模块-------------
        private WhiteBoardConnector whiteBoardConnecter = new SOLTADEX.Cpf.WhiteBoardConnector()
        {
            Size = SizeField.Fill,
            Background = Color.White,
            Visibility = Visibility.Hidden
        };

        /// <summary>
        /// Row 0 is the toolbar, row 1 takes the remaining height for the video grid and
        /// whiteboard, row 2 is the compact strip and row 3 the status bar. Every element that code
        /// needs later carries a Name and PresenterFor = this, which is what lets
        /// FindPresenterByName find it. The default images and tooltips match the initial toggle
        /// flags.
        /// </summary>
        protected override void InitializeComponent()
        {
            MarginTop = 0;
            MarginBottom = 0;
            MarginRight = 0;
            MarginLeft = 0;
            Size = SizeField.Fill;
            Children.Add(new Grid
            {
                Size = SizeField.Fill,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                },
                Children =
                {
                    new Grid
                    {
                        MarginTop = 0,
                        MarginLeft = 0,
                        MarginRight = 0,
                        Name = "topNav",
                        Background = Color.DeepSkyBlue,
                        PresenterFor = this,
                        Height = 56,
                        ColumnDefinitions =
                        {
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = GridLength.Auto },
                            new ColumnDefinition { Width = GridLength.Star },
                            new ColumnDefinition { Width = GridLength.Auto },
                        },
                        Children =
                        {
                            new Grid
                            {
                                RowDefinitions =
                                {
                                    new RowDefinition { Height = GridLength.Star },
                                    new RowDefinition { Height = GridLength.Star },
                                },
                                Children =
                                {
                                    new StackPanel
                                    {
                                        MarginLeft = 10,
                                        MarginBottom = 3,
                                        Height = 28,
                                        Orientation = Orientation.Horizontal,
                                        Children =
                                        {
                                            new Label
                                            {
                                                Size = SizeField.Fill,
                                                MarginTop = 0,
                                                MarginLeft = 0,
                                                Text = "主持人：",
                                                FontSize = 15f,
                                                Foreground = Color.White,
                                            },
                                            new Label
                                            {
                                                Size = SizeField.Fill,
                                                MarginTop = 0,
                                                MarginLeft = 0,
                                                Name = "skinLabel_userID",
                                                PresenterFor = this,
                                                Text = "aa01",
                                                FontSize = 15f,
                                                Foreground = Color.White,
                                            },
                                        },
                                        Attacheds = { { Grid.RowIndex, 0 } },
                                    },
                                    new StackPanel
                                    {
                                        Orientation = Orientation.Horizontal,
                                        MarginLeft = 10,
                                        MarginTop = 3,
                                        Children =
                                        {
                                            new Label
                                            {
                                                MarginLeft = 0,
                                                Text = "人  数：",
                                                FontSize = 15f,
                                                Foreground = Color.White,
                                            },
                                            new Label
                                            {
                                                MarginLeft = 0,
                                                Name = "skinLabel_totalNum",
                                                PresenterFor = this,
                                                Text = "1",
                                                FontSize = 15f,
                                                Foreground = Color.White,
                                            },
                                        },
                                        Attacheds = { { Grid.RowIndex, 1 } },
                                    },
                                },
                            },
                            new StackPanel
                            {
                                Orientation = Orientation.Horizontal,
                                Children =
                                {
                                    new Picture
                                    {
                                        ToolTip = "摄像头：开",
                                        MarginTop = 8,
                                        MarginLeft = 8,
                                        MarginBottom = 8,
                                        MarginRight = 8,
                                        Name = "skinCheckBox_camera",
                                        PresenterFor = this,
                                        Width = 35,
                                        Height = 35,
                                        Stretch = Stretch.Uniform,
                                        Source = "res://GALREDEX.ClientLinux/Resources/CameraSelect.png",
                                        Commands = { { "MouseDown", (s, e) => skinCheckBox_camera_MouseDown(s, (CPF.Input.MouseEventArgs)e) } },
                                    },
                                    new Picture
                                    {
                                        ToolTip = "扬声器：开",
                                        MarginTop = 8,
                                        MarginLeft = 8,
                                        MarginBottom = 8,
                                        MarginRight = 8,
                                        Width = 35,
                                        Height = 35,
                                        Name = "skinCheckBox_speaker",
                                        PresenterFor = this,
                                        Stretch = Stretch.UniformToFill,
                                        Source = "res://GALREDEX.ClientLinux/Resources/SpeakerSelect.png",
                                        Commands = { { "MouseDown", (s, e) => skinCheckBox_speaker_MouseDown(s, (CPF.Input.MouseEventArgs)e) } },
                                    },
                                    new Picture
                                    {
                                        Width = 40,
                                        Height = 40,
                                        MarginTop = 8,
                                        MarginLeft = 8,
                                        MarginBottom = 8,
                                        MarginRight = 8,
                                        ToolTip = "麦克风：关",
                                        Name = "skinCheckBox_mic",
                                        PresenterFor = this,
                                        Stretch = Stretch.UniformToFill,
                                        Source = "res://GALREDEX.ClientLinux/Resources/micNoSelect.png",
                                        Commands = { { "MouseDown", (s, e) => skinCheckBox_mic_MouseDown(s, (CPF.Input.MouseEventArgs)e) } },
                                    },
                                    new Picture
                                    {
                                        Width = 40,
                                        Height = 40,
                                        MarginTop = 8,
                                        MarginLeft = 8,
                                        MarginBottom = 8,
                                        MarginRight = 8,
                                        ToolTip = "远程桌面共享：关",
                                        Name = "skinCheckBox_desk",
                                        PresenterFor = this,
                                        Stretch = Stretch.UniformToFill,
                                        Source = "res://GALREDEX.ClientLinux/Resources/DesktopNoSelect.png",
                                        Commands = { { "MouseDown", (s, e) => skinCheckBox_desk_MouseDown(s, (CPF.Input.MouseEventArgs)e) } },
                                    },
                                    new Picture
                                    {
                                        ToolTip = "电子白板（主持人才有权限）：关",
                                        Visibility = Visibility.Collapsed,
                                        Width = 40,
                                        Height = 40,
                                        MarginTop = 8,
                                        MarginLeft = 8,
                                        MarginBottom = 8,
                                        MarginRight = 8,
                                        Name = "skinCheckBox_whilebord",
                                        PresenterFor = this,
                                        Source = "res://GALREDEX.ClientLinux/Resources/WhiteBoardNoSelect.png",
                                        Stretch = Stretch.UniformToFill,
                                        Commands = { { "MouseDown", (s, e) => skinCheckBox_whilebord_MouseDown(s, (CPF.Input.MouseEventArgs)e) } },
                                    },
                                    new TextBlock
                                    {
                                        Visibility = Visibility.Collapsed,
                                        Text = "您正在共享桌面！",
                                        FontSize = 15f,
                                        Foreground = "#FFFFFF",
                                        Name = "deskTop_myself",
                                        PresenterFor = this,
                                    },
                                },
                                Attacheds = { { Grid.ColumnIndex, 1 } },
                            },
                            new Picture
                            {
                                Visibility = Visibility.Hidden,
                                ToolTip = "",
                                Height = 35,
                                Width = 35,
                                Name = "deskTopFullScreen",
                                PresenterFor = this,
                                MarginRight = 5,
                                MarginBottom = 0,
                                Source = "res://GALREDEX.ClientLinux/Resources/FullScreen.png",
                                Stretch = Stretch.UniformToFill,
                                Commands = { { "MouseDown", (s, e) => deskTopFullScreen_MouseDown(s, (CPF.Input.MouseEventArgs)e) } },
                                Attacheds = { { Grid.ColumnIndex, 2 } },
                            },
                            new StackPanel
                            {
                                MarginRight = 0,
                                MarginBottom = 0,
                                Orientation = Orientation.Horizontal,
                                Children =
                                {
                                    new Border
                                    {
                                        Background = Color.LightGray,
                                        Name = "whiteBoardBtn",
                                        PresenterFor = this,
                                        Height = 30,
                                        Width = 60,
                                        BorderFill = Color.Transparent,
                                        Visibility = Visibility.Collapsed,
                                        MarginRight = 0,
                                        Child = new TextBlock
                                        {
                                            TextAlignment = TextAlignment.Center,
                                            VerticalAlignment = VerticalAlignment.Center,
                                            Text = "电子白板",
                                            MarginTop = 0,
                                            MarginBottom = 0,
                                        },
                                        Commands = { { "MouseDown", (s, e) => whiteBoardBtn_Click(s, (CPF.Input.MouseEventArgs)e) } },
                                    },
                                    new Border
                                    {
                                        Background = Color.LightSkyBlue,
                                        Name = "VideoBtn",
                                        BorderFill = Color.Transparent,
                                        PresenterFor = this,
                                        Height = 30,
                                        Width = 60,
                                        MarginLeft = 1,
                                        Visibility = Visibility.Visible,
                                        MarginRight = 0,
                                        Child = new TextBlock
                                        {
                                            TextAlignment = TextAlignment.Center,
                                            Text = "视频",
                                            VerticalAlignment = VerticalAlignment.Center,
                                            MarginTop = 0,
                                            MarginBottom = 0,
                                        },
                                        Commands = { { "MouseDown", (s, e) => VideoBtn_Click(s, (CPF.Input.MouseEventArgs)e) } },
                                    },
                                },
                                Attacheds = { { Grid.ColumnIndex, 3 } },
                            },
                        },
                        Attacheds = { { Grid.RowIndex, 0 } },
                    },
                    new Grid
                    {
                        MarginTop = 0,
                        MarginBottom = 0,
                        MarginLeft = 0,
                        MarginRight = 0,
                        Background = "#121212",
                        Name = "GridWhiteBoard",
                        PresenterFor = this,
                        Children =
                        {
                            new AutoScaleContainer
                            {
                                Size = SizeField.Fill,
                                Name = "cameraViewbox",
                                PresenterFor = this,
                                MarginTop = 0,
                                MarginLeft = 0,
                                MarginRight = 0,
                                MarginBottom = 0,
                            },
                        },
                        Attacheds = { { Grid.RowIndex, 1 } },
                    },
                    new ScrollViewer
                    {
                        Height = 52,
                        Width = 888,
                        Background = "#202020",
                        Name = "scroll_bottom",
                        PresenterFor = this,
                        HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden,
                        Content = new WrapPanel
                        {
                            Name = "flowLayoutPanel2",
                            PresenterFor = this,
                            MarginLeft = 0,
                            MarginRight = 0,
                        },
                        Attacheds = { { Grid.RowIndex, 2 } },
                    },
                    new Grid
                    {
                        MarginBottom = 0,
                        Background = Color.DeepSkyBlue,
                        Width = "100%",
                        Height = 36,
                        Children =
                        {
                            new StackPanel
                            {
                                MarginLeft = 0,
                                Orientation = Orientation.Horizontal,
                                Children =
                                {
                                    new TextBlock
                                    {
                                        MarginLeft = 20,
                                        Text = "当前登录：",
                                        FontSize = 15f,
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Foreground = Color.White,
                                    },
                                    new TextBlock
                                    {
                                        Name = "myselfId",
                                        PresenterFor = this,
                                        MarginLeft = 20,
                                        Text = "aa01",
                                        FontSize = 15f,
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Foreground = Color.White,
                                    },
                                },
                            },
                            new TextBlock
                            {
                                MarginRight = 20,
                                Name = "userDeviceState",
                                PresenterFor = this,
                                Text = "",
                                FontSize = 15f,
                                VerticalAlignment = VerticalAlignment.Center,
                                Foreground = Color.White,
                            },
                        },
                        Attacheds = { { Grid.RowIndex, 3 } },
                    },
                },
            });
            if (!DesignMode)
            {
                SetComponent();
            }
        }

        /// <summary>
        /// Returns null before Initialize sets groupExtension, and null whenever no one is sharing.
        /// </summary>
        public string ShareDeskId
        {
            get { return this.groupExtension?.DesktopSharedUserID; }
        }

        /// <summary>
        /// Each flag is flipped by its toolbar MouseDown handler, and the starting values match the
        /// starting images: camera on, mic off, speaker on, desktop and whiteboard off.
        /// </summary>
        private bool isMyselfVideo = true, isMyselfMic = false, isMyselfSpeak = true, isMyselfDesktop = false, isWhiteBoard = false;
        /// <summary>
        /// The local user's panel pair, created with the control and bound to the local chat unit
        /// in Initialize.
        /// </summary>
        public VideoPanel myselfPanel = new VideoPanel();
        public VideoHidePanel myselfHidePanel = new VideoHidePanel();
        
        /// <summary>
        /// Must run after the tree is built, because every lookup depends on the named presenters
        /// already existing.
        /// </summary>
        public void SetComponent()
        {
            this.topNav = this.FindPresenterByName<Grid>("topNav");
            this.skinLabel_userID = this.FindPresenterByName<Label>("skinLabel_userID");
            this.skinCheckBox_camera = this.FindPresenterByName<Picture>("skinCheckBox_camera");
            this.skinCheckBox_speaker = this.FindPresenterByName<Picture>("skinCheckBox_speaker");
            this.skinCheckBox_mic = this.FindPresenterByName<Picture>("skinCheckBox_mic");
            this.skinCheckBox_desk = this.FindPresenterByName<Picture>("skinCheckBox_desk");
            this.skinCheckBox_whilebord = this.FindPresenterByName<Picture>("skinCheckBox_whilebord");
            this.deskTopFullScreen = this.FindPresenterByName<Picture>("deskTopFullScreen");
            this.myselfId = this.FindPresenterByName<TextBlock>("myselfId");
            this.scroll_bottom = this.FindPresenterByName<ScrollViewer>("scroll_bottom");
            this.userDeviceState = this.FindPresenterByName<TextBlock>("userDeviceState");
            this.VideoBtn = this.FindPresenterByName<Border>("VideoBtn");
            this.whiteBoardBtn = this.FindPresenterByName<Border>("whiteBoardBtn");
            this.cameraViewbox = this.FindPresenterByName<AutoScaleContainer>("cameraViewbox");
            this.skinLabel_totalNum = this.FindPresenterByName<Label>("skinLabel_totalNum");
            this.flowLayoutPanel2 = this.FindPresenterByName<WrapPanel>("flowLayoutPanel2");
            this.deskTop_myself = this.FindPresenterByName<TextBlock>("deskTop_myself");

            this.GridWhiteBoard = this.FindPresenterByName<Grid>("GridWhiteBoard");
            // The whiteboard connector shares the middle cell with cameraViewbox and starts
            // hidden, so the tab buttons only switch which of the two is visible.
            this.GridWhiteBoard.Children.Add(whiteBoardConnecter);

            this.PropertyChanged += new EventHandler<CPFPropertyChangedEventArgs>(MultiVideoChatContainer_PropertyChanged);
        }

        /// <summary>
        /// Because the match is Contains("Size"), any property whose name includes that text
        /// triggers it. A zero width, as before the first layout, is ignored, so the strip never
        /// shrinks to nothing.
        /// </summary>
        public void MultiVideoChatContainer_PropertyChanged(object sender, CPFPropertyChangedEventArgs e)
        {
            MultiVideoChatContainer control = (MultiVideoChatContainer)sender;
            if (e.PropertyName.Contains("Size"))
            {
                if (control.ActualSize.Width > 0f)
                {
                    this.scroll_bottom.Width = control.ActualSize.Width;
                }
            }
        }

        public void SetUserControl_SizeChanged()
        {
            this.cameraViewbox.UserControl_SizeChanged();
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        /// <summary>
        /// Leaves the multi-chat group first and then disposes the manager, so the exit is sent
        /// while the manager is still usable.
        /// </summary>
        public void Close()
        {
            if (this.multimediaManager != null)
            {
                this.multimediaManager.ChatGroupEntrance.Exit(ChatType.MultiChat, this.chatGroup.GroupID);
            }
            this.multimediaManager.Dispose();
        }
        #region IMemberNameGetter
        public interface IMemberNameGetter { string GetMemberName(string memberID); }
        /// <summary>
        /// The default implementation uses the member ID itself as the display name.
        /// </summary>
        public class DefaultMemberNameGetter : IMemberNameGetter
        {
            #region IMemberNameGetter 成员

            public string GetMemberName(string memberID)
            {
                return memberID;
            }

            #endregion
        }
        #endregion

        /// <summary>
        /// Both are set in Initialize; chatGroup is what the handlers query to map a member ID to
        /// its unit and its Tag.
        /// </summary>
        private IMultimediaManager multimediaManager;
        private IChatGroup chatGroup;

        /// <summary>
        /// Pairs one member's grid panel with its strip panel. It is stored boxed in IChatUnit.Tag
        /// and read back either with `as VideoAllPanel?` plus .Value, which throws
        /// InvalidOperationException when the Tag holds no VideoAllPanel, or with a direct cast.
        /// </summary>
        public struct VideoAllPanel
        {
            public VideoPanel videoPanel;
            public VideoHidePanel videoHidePanel;
        }

        /// <summary>
        /// If the group names a moderator who is not in the group, the method returns early,
        /// skipping the desktop and whiteboard opening, grid sizing and the overflow move. Any
        /// exception is shown in a message box and the remaining steps are skipped.
        /// </summary>
        public void Initialize(IMultimediaManager _multimediaManager, string chatGroupID, GroupExtension _groupExtension, MainWindow main)
        {
            try
            {
                // Subscribed first so that resizes of the grid container re-tile the panels from
                // the start.
                this.cameraViewbox.videoPanelSizeChange += CameraViewbox_videoPanelSizeChange;
                this.groupId = chatGroupID;
                this.groupExtension = _groupExtension;
                this.multimediaManager = _multimediaManager;
                this.mainWindow = main;
                this.loginId = multimediaManager.CurrentUserID;
                this.skinLabel_userID.Text = this.groupExtension.ModeratorID;
                myselfId.Text = multimediaManager.CurrentUserID.ToString();
                this.multimediaManager.SpeakerVoiceNotified += this.MultimediaManager_SpeakerVoiceNotified;
                // The local unit is created and tagged before Join, so the Tag is in place when
                // later handlers find the local user through chatGroup.GetMember(loginId).
                IChatUnit myUnit = this.multimediaManager.ChatGroupEntrance.CreateChatUnit(loginId);
                this.myselfPanel.Initialize(myUnit, true);
                this.myselfHidePanel.Initialize(true, myUnit, true);
                // The local panel goes in at index 0 so that it starts at the front of the grid.
                this.cameraViewbox.FlowLayoutPanel.Children.Insert(0, myselfPanel);
                //跟新头像麦克风状态
                this.myselfPanel.ShowMicState(loginId, loginId == groupExtension.ModeratorID);
                this.myselfPanel.ChangeState += Panel_ChangeState;
                this.myselfPanel.CameraStateChange += Panel_CameraStateChange;
                this.myselfPanel.VideoByCount += Panel_VideoByCount;
                this.myselfPanel.VideoConnect += Panel_VideoConnect;
                this.myselfPanel.ShowMicState(loginId, this.loginId == groupExtension.ModeratorID);
                var panels = new MultiVideoChatContainer.VideoAllPanel
                {
                    videoPanel = myselfPanel,
                    videoHidePanel = myselfHidePanel
                };
                myUnit.Tag = panels;
                // Join returns the group, which is given the local unit and then receives join and
                // exit events.
                chatGroup = this.multimediaManager.ChatGroupEntrance.Join(ChatType.MultiChat, chatGroupID);
                chatGroup.MyChatUnit = myUnit;
                chatGroup.SomeoneJoin += this.chatGroup_SomeoneJoin;
                chatGroup.SomeoneExit += this.chatGroup_SomeoneExit;
                // For example, with the local panel plus eight remote panels the grid holds nine,
                // so the next remote member and every later one goes to the front of the strip
                // instead.
                foreach (IChatUnit remoteUnit in this.chatGroup.GetOtherMembers())
                {
                    VideoPanel panel = new VideoPanel();
                    panel.Initialize(remoteUnit, false);
                    VideoHidePanel hidePanel = new VideoHidePanel();
                    hidePanel.Initialize(true, remoteUnit, false);
                    var panels1 = new MultiVideoChatContainer.VideoAllPanel
                    {
                        videoPanel = panel,
                        videoHidePanel = hidePanel
                    };
                    if (this.cameraViewbox.FlowLayoutPanel.Children.Count >= 9)
                    {
                        this.flowLayoutPanel2.Children.Insert(0, hidePanel);
                    }
                    else
                    {
                        // videoShowCount, the running count kept by Panel_VideoByCount, is used as
                        // the insertion index.
                        this.cameraViewbox.FlowLayoutPanel.Children.Insert(videoShowCount, panel);
                    }

                    panel.ChangeState += Panel_ChangeState;
                    panel.CameraStateChange += Panel_CameraStateChange;
                    panel.VideoByCount += Panel_VideoByCount;
                    //将装有两种控件的对象绑定到远程视频节点上
                    remoteUnit.Tag = panels1;
                    panel.VideoConnect += Panel_VideoConnect;
                }
                // GetOtherMembers excludes the local user, hence the added 1.
                TotalNumChange(chatGroup.GetOtherMembers().Count + 1);
                //开启桌面共享与摄像头
                if (this.groupExtension.ModeratorID != null)
                {
                    if (this.groupExtension.ModeratorID == multimediaManager.CurrentUserID)
                    {
                        this.skinCheckBox_whilebord.Visibility = Visibility.Visible;
                        multimediaManager.OutputAudio = true;
                        isMyselfVideo = true;
                        isMyselfMic = true;
                        this.skinCheckBox_camera.Source = ResourceManager.Singleton.CameraOpenImage;
                        this.skinCheckBox_mic.Source = ResourceManager.Singleton.MicOpenImage;
                        this.skinCheckBox_mic.ToolTip = "麦克风：开";
                    }
                    if (this.chatGroup.GetMember(this.groupExtension.ModeratorID) == null)
                    {
                        return;
                    }
                }
                //桌面共享
                if (_groupExtension.DesktopSharedUserID != null)
                {
                    // Opens the shared desktop window at once when someone is already sharing on
                    // entry.
                    this.OpenRemotingDesktop(this.groupExtension.DesktopSharedUserID);
                }

                if (_groupExtension.IsModeratorWhiteBoardNow)
                {
                    OpenRemotingWhiteBoard(this.groupId);
                }
                if (this.myselfPanel.DynamicCameraConnector.Connected)
                {
                    this.topNav.IsHitTestVisible = true;
                }
                // Tiles the grid for the members placed above.
                VideoSizeChange(new Size(this.cameraViewbox.FlowLayoutPanel.Width.Value, this.cameraViewbox.FlowLayoutPanel.Height.Value));
                // If the grid holds more than nine panels, the local panel is moved out to the
                // strip.
                VideoNumBeyond();
                if (isVideoShowBeyond)
                {
                    this.cameraViewbox.FlowLayoutPanel.Children.Remove(myselfPanel);
                    this.flowLayoutPanel2.Children.Insert(0, myselfHidePanel);
                    this.myselfHidePanel.cameraVisibilityChange(true);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message + " - " + e.StackTrace, null, null);
            }
        }
        
        /// <summary>
        /// Runs when a member's camera connector is no longer outputting: that member's grid panel
        /// is taken out, its strip panel goes to the front of the strip and the grid is re-tiled.
        /// </summary>
        public void Panel_VideoConnect(IChatUnit chatUnit)
        {
            if (!chatUnit.DynamicCameraConnector.OwnerOutput)
            {
                this.cameraViewbox.FlowLayoutPanel.Children.Remove((chatUnit.Tag as MultiVideoChatContainer.VideoAllPanel?).Value.videoPanel);
                this.flowLayoutPanel2.Children.Insert(0, (chatUnit.Tag as MultiVideoChatContainer.VideoAllPanel?).Value.videoHidePanel);
                this.myselfHidePanel.cameraVisibilityChange(false);
                VideoSizeChange(new Size(this.cameraViewbox.FlowLayoutPanel.Width.Value, this.cameraViewbox.FlowLayoutPanel.Height.Value));
            }
        }

        #region 事件响应
        /// <summary>
        /// Forwards the container's new size so the tiles follow it.
        /// </summary>
        public void CameraViewbox_videoPanelSizeChange(Size size)
        {
            VideoSizeChange(size);
        }

        /// <summary>
        /// Set only by VideoNumBeyond; true while the grid holds more than nine panels, and then
        /// camera changes only update strip panels instead of moving anything.
        /// </summary>
        bool isVideoShowBeyond = false;
        int videoShowCount = 0;
        /// <summary>
        /// A negative count is dropped only when the total is already 0: 0 + (-1) stays 0, while 3
        /// + (-1) gives 2.
        /// </summary>
        public void Panel_VideoByCount(int count)
        {
            if (count < 0 && this.videoShowCount == 0)
            {
                return;
            }
            this.videoShowCount += count;
        }
        /// <summary>
        /// Every grid child is cast to VideoPanel, so the grid must hold nothing else. For a 900 by
        /// 600 area, five or more panels get (600 - 6) / 3 = 198 by (900 - 12) / 3 = 296, two to
        /// four get (600 - 4) / 2 = 298 by (900 - 8) / 2 = 446, one gets 598 by 896, and an empty
        /// grid is left alone.
        /// </summary>
        public void VideoSizeChange(Size size)
        {
            if (this.cameraViewbox.FlowLayoutPanel.Children.Count > 4)
            {
                foreach (VideoPanel panel in this.cameraViewbox.FlowLayoutPanel.Children)
                {
                    //网格化显示
                    panel.Height = (size.Height - 6) / 3;
                    panel.Width = (size.Width - 12) / 3;
                }
            }
            else if (this.cameraViewbox.FlowLayoutPanel.Children.Count <= 4 && this.cameraViewbox.FlowLayoutPanel.Children.Count > 1)
            {
                foreach (VideoPanel panel in this.cameraViewbox.FlowLayoutPanel.Children)
                {
                    panel.Height = (size.Height - 4) / 2;
                    panel.Width = (size.Width - 8) / 2;
                }
            }
            else if (this.cameraViewbox.FlowLayoutPanel.Children.Count == 1)
            {
                foreach (VideoPanel panel in this.cameraViewbox.FlowLayoutPanel.Children)
                {
                    panel.Height = size.Height - 2;
                    panel.Width = size.Width - 4;
                }
            }
        }

        /// <summary>
        /// The threshold is strictly more than nine, so exactly nine panels still count as fitting.
        /// </summary>
        public void VideoNumBeyond()
        {
            isVideoShowBeyond = this.cameraViewbox.FlowLayoutPanel.Children.Count > 9 ? true : false;
        }
        
        public void TotalNumChange(int num)
        {
            this.skinLabel_totalNum.Text = num.ToString();
        }
        
        /// <summary>
        /// Runs on the UI thread. Every member's level indicator is first reset by passing null,
        /// then each reported user still in the group gets its own level, so members missing from
        /// the list show as silent. Every member's Tag must already hold a VideoAllPanel.
        /// </summary>
        public void MultimediaManager_SpeakerVoiceNotified(List<UserDecibel> decibels)
        {
            SOLTADEX.Cpf.UiSafeInvoker.ActionOnUI(new CbGeneric(() =>
            {
                VideoPanel myPanel = (chatGroup.GetMember(this.loginId).Tag as MultiVideoChatContainer.VideoAllPanel?).Value.videoPanel;
                VideoHidePanel myHidePanel = (chatGroup.GetMember(this.loginId).Tag as MultiVideoChatContainer.VideoAllPanel?).Value.videoHidePanel;
                myPanel.SpeakerDecibelChange(null);
                myHidePanel.SpeakerDecibelDownChange(null);
                foreach (IChatUnit remoteUnit in this.chatGroup.GetOtherMembers())
                {
                    (remoteUnit.Tag as MultiVideoChatContainer.VideoAllPanel?).Value.videoPanel.SpeakerDecibelChange(null);
                    (remoteUnit.Tag as MultiVideoChatContainer.VideoAllPanel?).Value.videoHidePanel.SpeakerDecibelDownChange(null);
                }
                foreach (UserDecibel material in decibels)
                {
                    if (this.chatGroup.GetMember(material.UserID) != null)
                    {
                        VideoPanel panel = (this.chatGroup.GetMember(material.UserID).Tag as MultiVideoChatContainer.VideoAllPanel?).Value.videoPanel;
                        VideoHidePanel hidePanel = (this.chatGroup.GetMember(material.UserID).Tag as MultiVideoChatContainer.VideoAllPanel?).Value.videoHidePanel;
                        panel.SpeakerDecibelChange(material);
                        hidePanel.SpeakerDecibelDownChange(material);
                    }
                }
            }));
        }

        /// <summary>
        /// The local user is skipped because the camera toggle moves its own panels.
        /// </summary>
        private void Panel_CameraStateChange(bool isOpenCamera, IChatUnit unit)
        {
            if (unit.MemberID == this.loginId)
            {
                return;
            }
            VideoNumBeyond();
            // A direct cast, so a unit without a VideoAllPanel Tag throws InvalidCastException
            // here.
            MultiVideoChatContainer.VideoAllPanel panels = (MultiVideoChatContainer.VideoAllPanel)unit.Tag;
            // In overflow only the strip panel's camera indicator changes; otherwise the grid
            // panel and strip panel swap places and the grid is re-tiled.
            if (isVideoShowBeyond)
            {
                panels.videoHidePanel.cameraVisibilityChange(isOpenCamera);
            }
            else
            {
                if (isOpenCamera)
                {
                    this.flowLayoutPanel2.Children.Remove(panels.videoHidePanel);
                    this.cameraViewbox.FlowLayoutPanel.Children.Insert(videoShowCount, panels.videoPanel);
                }
                else
                {
                    this.cameraViewbox.FlowLayoutPanel.Children.Remove(panels.videoPanel);
                    // ClearImage is called on the camera view of the panel leaving the grid.
                    panels.videoPanel.CameraPanel1.ClearImage();
                    this.flowLayoutPanel2.Children.Insert(0, panels.videoHidePanel);
                    panels.videoHidePanel.cameraVisibilityChange(false);
                }
                VideoSizeChange(new Size(this.cameraViewbox.FlowLayoutPanel.Width.Value, this.cameraViewbox.FlowLayoutPanel.Height.Value));
            }
        }

        /// <summary>
        /// Writes the member ID followed by the message to the status bar; the desktop and
        /// whiteboard notifications use it too.
        /// </summary>
        public void Panel_ChangeState(string ownerID, string stateInformation)
        {
            this.userDeviceState.Text = ownerID + stateInformation;
        }
        #endregion

        #region 成员更新
        /// <summary>
        /// Runs on the UI thread. A member without a camera channel goes to the strip with its
        /// camera shown off; a connected member goes to the strip with the camera shown on when the
        /// grid is already in overflow, and otherwise into the grid at videoShowCount.
        /// </summary>
        public void chatGroup_SomeoneJoin(IChatUnit unit)
        {
            SOLTADEX.Cpf.UiSafeInvoker.ActionOnUI(new CbGeneric(() =>
            {
                VideoPanel panel = new VideoPanel();
                panel.Initialize(unit, false);
                VideoHidePanel hidePanel = new VideoHidePanel();
                hidePanel.Initialize(false, unit, false);
                var panels = new MultiVideoChatContainer.VideoAllPanel
                {
                    videoPanel = panel,
                    videoHidePanel = hidePanel
                };
                if (panel.CameraConnectResult != ConnectResult.Success)//没有建立视频传输通道
                {
                    this.flowLayoutPanel2.Children.Insert(0, hidePanel);
                    hidePanel.cameraVisibilityChange(false);
                }
                else
                {
                    // isVideoShowBeyond still reflects the grid before this member, since it is
                    // recomputed only after placement.
                    if (isVideoShowBeyond)
                    {
                        this.flowLayoutPanel2.Children.Insert(0, hidePanel);
                        hidePanel.cameraVisibilityChange(true);
                    }
                    else
                    {
                        this.cameraViewbox.FlowLayoutPanel.Children.Insert(videoShowCount, panel);
                    }
                }
                TotalNumChange(this.chatGroup.GetOtherMembers().Count + 1);
                panel.ChangeState += Panel_ChangeState;
                panel.CameraStateChange += Panel_CameraStateChange;
                panel.VideoByCount += Panel_VideoByCount;
                panel.VideoConnect += Panel_VideoConnect;
                //将装有两种控件的对象绑定到远程视频节点上
                unit.Tag = panels;
                VideoNumBeyond();
                VideoSizeChange(new Size(this.cameraViewbox.FlowLayoutPanel.Width.Value, this.cameraViewbox.FlowLayoutPanel.Height.Value));
            }));
        }

        /// <summary>
        /// Runs on the UI thread. The grid is searched first, casting every child to VideoPanel; an
        /// unknown member ID returns before anything changes, including the count.
        /// </summary>
        public void chatGroup_SomeoneExit(string memberID)
        {
            SOLTADEX.Cpf.UiSafeInvoker.ActionOnUI(new CbGeneric(() =>
            {
                VideoPanel panel = null;
                VideoHidePanel hidePanel = null;
                foreach (VideoPanel temp in this.cameraViewbox.FlowLayoutPanel.Children)
                {
                    if (temp.MemberID == memberID)
                    {
                        panel = temp;
                        break;
                    }
                }
                // A member not in the grid is looked for in the strip, where a member whose camera
                // is off or not connected sits.
                if (panel == null)
                {
                    foreach (VideoHidePanel temp in this.flowLayoutPanel2.Children)
                    {
                        if (temp.MemberID == memberID)
                        {
                            hidePanel = temp;
                            break;
                        }
                    }
                }             
                if (panel == null && hidePanel == null)
                {
                    return;
                }
                
                // The count is taken again from the group's member list plus the local user.
                TotalNumChange(this.chatGroup.GetOtherMembers().Count + 1);

                // A departing sharer ends the shared desktop on this client.
                if (memberID == this.groupExtension.DesktopSharedUserID)
                {
                    string login_changeTo = this.chatGroup.GetMember(this.groupExtension.ModeratorID) == null ? this.groupExtension.ModeratorID : this.loginId;
                    this.CloseRemotingDesktop();
                }
                // The whiteboard closes only when the departing member is the moderator and a
                // board is active.
                if (memberID == this.groupExtension.ModeratorID && this.groupExtension.IsModeratorWhiteBoardNow)
                {
                    this.CloseRemotingWhiteBoard();
                }

                // Only a grid panel's camera connector is disconnected; a strip entry is just
                // removed.
                if (panel != null)
                {
                    panel.DynamicCameraConnector.Disconnect();
                }

                // Exactly one of the two is non-null here, because the strip is searched only when
                // the grid search fails and the case where both fail has already returned.
                if (panel == null)
                {
                    this.flowLayoutPanel2.Children.Remove(hidePanel);
                }
                else if (hidePanel == null)
                {
                    this.cameraViewbox.FlowLayoutPanel.Children.Remove(panel);
                }

                VideoSizeChange(new Size(this.cameraViewbox.FlowLayoutPanel.Width.Value, this.cameraViewbox.FlowLayoutPanel.Height.Value));
                VideoNumBeyond();
            }));
        }
        #endregion

        #region 菜单栏按钮点击事件
        /// <summary>
        /// isWhiteBoardWatching is set by whiteBoardBtn_Click and cleared when the board closes;
        /// both flags decide whether closing a feature must switch the middle area back to video.
        /// </summary>
        bool isWhiteBoardWatching = false, isDeskTopWatching = false;
        /// <summary>
        /// Host-only toggle, since Initialize shows it just for the moderator. The group ID serves
        /// as the board ID. The shared flag and the whiteboard tab change with each state, and the
        /// other members are told through a RequestWhiteBoard message whose payload is the one-byte
        /// BitConverter encoding of the new state.
        /// </summary>
        public void skinCheckBox_whilebord_MouseDown(CpfObject s, CPF.Input.MouseEventArgs e)
        {
            this.isWhiteBoard = !this.isWhiteBoard;
            this.skinCheckBox_whilebord.Source = isWhiteBoard ? ResourceManager.Singleton.WhiteBoardOpenImage : ResourceManager.Singleton.WhiteBoardCloseImage;
            this.skinCheckBox_whilebord.ToolTip = isWhiteBoard ? "电子白板（主持人才有权限）：开" : "电子白板（主持人才有权限）：关";
            if (isWhiteBoard)//发送白板连接信息
            {
                this.whiteBoardConnect(this.groupId);
                this.groupExtension.IsModeratorWhiteBoardNow = true;
                whiteBoardBtn.Visibility = Visibility.Visible;
                this.multimediaManager.SendCustomizedMessage(null, (int)CustomizedChatType.RequestWhiteBoard, BitConverter.GetBytes(isWhiteBoard), this.groupId);
            }
            else
            {
                whiteBoardBtn.Visibility = Visibility.Collapsed;
                this.whiteBoardConnecter.Disconnect();
                if (isWhiteBoardWatching)
                {
                    whiteBoardBtn.Background = "#D5D5D5";
                    this.whiteBoardConnecter.Visibility = Visibility.Hidden;
                    this.VideoBtn.Background = "#87CEFA";
                    this.cameraViewbox.Visibility = Visibility.Visible;
                    isWhiteBoardWatching = false;
                }
                this.multimediaManager.SendCustomizedMessage(null, (int)CustomizedChatType.RequestWhiteBoard, BitConverter.GetBytes(isWhiteBoard), this.groupId);//关闭白板连接通知
                this.groupExtension.IsModeratorWhiteBoardNow = false;
            }
        }
        /// <summary>
        /// Turning sharing on is refused while DesktopSharedUserID names anyone, including the
        /// local user; the flag is flipped back and the method returns, so the image and tooltip
        /// keep their old state. Otherwise the local user is recorded as sharer and a
        /// RequestDesktop message carries the one-byte encoding of the new state.
        /// </summary>
        public void skinCheckBox_desk_MouseDown(CpfObject s, CPF.Input.MouseEventArgs e)
        {
            this.isMyselfDesktop = !this.isMyselfDesktop;
            if (isMyselfDesktop)
            {
                if (this.groupExtension.DesktopSharedUserID != null)
                {
                    CPF.Controls.MessageBox.Show(string.Format("{0}正在共享桌面", this.groupExtension.DesktopSharedUserID), "ERROR", null);
                    this.isMyselfDesktop = !this.isMyselfDesktop;
                    return;
                }
                this.deskTop_myself.Visibility = Visibility.Visible;
                this.groupExtension.DesktopSharedUserID = this.loginId;
                this.multimediaManager.SendCustomizedMessage(null, (int)CustomizedChatType.RequestDesktop, BitConverter.GetBytes(isMyselfDesktop), this.groupId);
            }
            else
            {
                if (isDeskTopWatching)//如果是在远程桌面的界面则关闭远程桌面则切换到视频小窗口界面
                {
                    this.VideoBtn.Background = "#87CEFA";
                    this.cameraViewbox.Visibility = Visibility.Visible;
                    isDeskTopWatching = false;
                }
                this.multimediaManager.SendCustomizedMessage(null, (int)CustomizedChatType.RequestDesktop, BitConverter.GetBytes(isMyselfDesktop), this.groupId);
                // Cleared after the notice is sent, so the shared state records no sharer once the
                // local share stops.
                this.groupExtension.DesktopSharedUserID = null;
                this.deskTop_myself.Visibility = Visibility.Collapsed;
                if (bigDeskTopWindow != null)
                {
                    bigDeskTopWindow.Close();
                    bigDeskTopWindow = null;
                }
            }
            // Image and tooltip are set after both branches so they always match the final flag.
            this.skinCheckBox_desk.Source = isMyselfDesktop ? ResourceManager.Singleton.DesktopOpenImage : ResourceManager.Singleton.DesktopCloseImage;
            this.skinCheckBox_desk.ToolTip = isMyselfDesktop ? "远程桌面共享：开" : "远程桌面共享：关";
        }
        /// <summary>
        /// The image and tooltip change at once, but the panel's mic display and the manager's
        /// audio output change only after the control is initialized.
        /// </summary>
        public void skinCheckBox_mic_MouseDown(CpfObject s, CPF.Input.MouseEventArgs e)
        {
            this.isMyselfMic = !this.isMyselfMic;
            this.skinCheckBox_mic.Source = isMyselfMic ? ResourceManager.Singleton.MicOpenImage : ResourceManager.Singleton.MicCloseImage;
            this.skinCheckBox_mic.ToolTip = isMyselfMic ? "麦克风 ：开" : "麦克风：关";
            if (this.IsInitialized)
            {
                this.myselfPanel.ShowMicState(loginId, isMyselfMic);
                this.multimediaManager.OutputAudio = this.isMyselfMic;
            }

        }
        public void skinCheckBox_speaker_MouseDown(CpfObject s, CPF.Input.MouseEventArgs e)
        {
            this.isMyselfSpeak = !this.isMyselfSpeak;
            this.skinCheckBox_speaker.Source = isMyselfSpeak ? ResourceManager.Singleton.SpeakerOpenImage : ResourceManager.Singleton.SpeakerCloseImage;
            this.skinCheckBox_speaker.ToolTip = isMyselfSpeak ? "扬声器：开" : "扬声器：关";
            if (this.IsInitialized)
            {
                // Mute is the inverse of the speaker flag: speaker on means not muted.
                this.multimediaManager.Mute = !this.isMyselfSpeak;
            }
        }
        /// <summary>
        /// The pair is found through chatGroup.GetMember(loginId), so Initialize must have run. In
        /// overflow only the strip indicator changes; otherwise the panels swap places even before
        /// initialization, while video output and re-tiling wait for it.
        /// </summary>
        private void skinCheckBox_camera_MouseDown(CpfObject s, CPF.Input.MouseEventArgs e)
        {
            this.isMyselfVideo = !this.isMyselfVideo;
            this.skinCheckBox_camera.Source = isMyselfVideo ? ResourceManager.Singleton.CameraOpenImage : ResourceManager.Singleton.CameraCloseImage;
            this.skinCheckBox_camera.ToolTip = isMyselfVideo ? "摄像头：开" : "摄像头：关";
            VideoPanel panel = (chatGroup.GetMember(this.loginId).Tag as MultiVideoChatContainer.VideoAllPanel?).Value.videoPanel;
            VideoHidePanel hidePanel = (chatGroup.GetMember(this.loginId).Tag as MultiVideoChatContainer.VideoAllPanel?).Value.videoHidePanel;
            VideoNumBeyond();
            if (isVideoShowBeyond)
            {
                hidePanel.cameraVisibilityChange(isMyselfVideo);
            }
            else
            {
                if (!isMyselfVideo)
                {
                    this.cameraViewbox.FlowLayoutPanel.Children.Remove(panel);
                    panel.CameraPanel1.ClearImage();
                    this.flowLayoutPanel2.Children.Insert(0, hidePanel);
                    hidePanel.cameraVisibilityChange(false);
                }
                else
                {
                    this.flowLayoutPanel2.Children.Remove(hidePanel);
                    this.cameraViewbox.FlowLayoutPanel.Children.Insert(videoShowCount, panel);
                }
            }
            if (this.IsInitialized)
            {
                this.multimediaManager.OutputVideo = this.isMyselfVideo;
                VideoSizeChange(new Size(this.cameraViewbox.FlowLayoutPanel.Width.Value, this.cameraViewbox.FlowLayoutPanel.Height.Value));
            }
        }
        #endregion
        #region 远程桌面
        /// <summary>
        /// Opens the shared desktop window with this container as its owner and disables the
        /// full-screen picture until DeskTopBtnHitTestVisibleChange(true) is called.
        /// </summary>
        public void desktopConnect(string desktopId)
        {
            bigDeskTopWindow = new BigDesktop(desktopId, this);
            bigDeskTopWindow.Show();
            DeskTopBtnHitTestVisibleChange(false);
        }
        public void DeskTopBtnHitTestVisibleChange(bool isHitTestVisible)
        {
            this.deskTopFullScreen.IsHitTestVisible = isHitTestVisible;
        }
        /// <summary>
        /// When the local user is the sharer, DesktopSharedUserID already holds loginId, so the
        /// window opens on the local user's own desktop.
        /// </summary>
        public void deskTopFullScreen_MouseDown(object sender, CPF.Input.MouseEventArgs e)
        {
            if (this.groupExtension.DesktopSharedUserID != null || this.isMyselfDesktop)
            {
                this.desktopConnect(this.groupExtension.DesktopSharedUserID);
            }
        }
        #endregion

        #region 电子白板
        /// <summary>
        /// Handlers are attached on each call, and the connection starts only if the connector is
        /// not already connected. BeginConnect only starts the attempt; the result arrives through
        /// ConnectEnded.
        /// </summary>
        public void whiteBoardConnect(string whiteBoardId)
        {
            this.whiteBoardConnecter.ConnectEnded += new CbGeneric<string, ConnectResult>(this.WhiteBoardConnecter_ConnectEnded);
            this.whiteBoardConnecter.Disconnected += new CbGeneric<string, ConnectorDisconnectedType>(this.WhiteBoardConnecter_Disconnected);
            if (!this.whiteBoardConnecter.Connected)
            {
                // The main window is assigned as the connector's parent window before connecting.
                this.whiteBoardConnecter.ParentWindow = this.mainWindow;
                this.whiteBoardConnecter.BeginConnect(whiteBoardId);
            }
        }
        public void WhiteBoardConnecter_Disconnected(string boardId, ConnectorDisconnectedType type)
        {
        }
        /// <summary>
        /// Runs on the UI thread; only a result other than Success shows a message, with the result
        /// name appended.
        /// </summary>
        public void WhiteBoardConnecter_ConnectEnded(string boardId, ConnectResult res)
        {
            UiSafeInvoker.ActionOnUI(new CbGeneric(() =>
            {
                if (res != ConnectResult.Success)
                {
                    CPF.Controls.MessageBox.Show("电子白板连接失败！" + res.ToString(), null, null);
                }
            }));
        }
        #endregion

        #region 状态变化通知
        /// <summary>
        /// 开启远程桌面通知 
        /// </summary>
        /// <param name="broadcasterID"></param>
        public void OpenRemotingDesktop(string broadcasterID)
        {
            // Opens the window immediately, shows the full-screen picture with the sharer in its
            // tooltip, records the sharer and reports it in the status bar.
            UiSafeInvoker.ActionOnUI(new CbGeneric(() =>
            {
                this.desktopConnect(broadcasterID);
                this.deskTopFullScreen.Visibility = Visibility.Visible;
                this.groupExtension.DesktopSharedUserID = broadcasterID;
                this.deskTopFullScreen.ToolTip = string.Format("打开{0}的共享桌面", this.groupExtension.DesktopSharedUserID);
                this.Panel_ChangeState(broadcasterID, "开启远程桌面");
            }));
        }
        /// <summary>
        /// 关闭远程桌面通知
        /// </summary>
        public void CloseRemotingDesktop()
        {
            // Restores the video view if needed, hides the full-screen picture, reports the
            // closing sharer, clears the sharer and closes the desktop window if one is open.
            UiSafeInvoker.ActionOnUI(new CbGeneric(() =>
            {
                if (isDeskTopWatching)//如果当前远程桌面开启则关闭切换回视频
                {
                    this.VideoBtn.Background = "#87CEFA";
                    this.cameraViewbox.Visibility = Visibility.Visible;
                    isDeskTopWatching = false;
                }
                this.deskTopFullScreen.Visibility = Visibility.Hidden;
                this.deskTopFullScreen.ToolTip = "";
                IChatUnit cUnit = chatGroup.GetMember(this.groupExtension.ModeratorID) ?? chatGroup.GetMember(this.loginId);
                VideoPanel pane = (cUnit.Tag as MultiVideoChatContainer.VideoAllPanel?).Value.videoPanel;
                // The status text reads the sharer ID before the next step clears it.
                this.Panel_ChangeState(this.groupExtension.DesktopSharedUserID, "关闭远程桌面");
                this.groupExtension.DesktopSharedUserID = null;
                if (this.bigDeskTopWindow != null)
                {
                    this.bigDeskTopWindow.Close();
                    this.bigDeskTopWindow = null;
                }
            }));
        }
        /// <summary>
        /// 白板连接
        /// </summary>
        /// <param name="whiteBoardID"></param>
        public void OpenRemotingWhiteBoard(string whiteBoardID)
        {
            // Initialize passes the group ID, matching the board ID the moderator's toggle
            // connects with.
            UiSafeInvoker.ActionOnUI(new CbGeneric(() =>
            {
                this.whiteBoardConnect(whiteBoardID);
                this.whiteBoardBtn.Visibility = Visibility.Visible;
                this.groupExtension.IsModeratorWhiteBoardNow = true;
                this.Panel_ChangeState(this.groupExtension.ModeratorID, "开启电子白板");
            }));
        }
        /// <summary>
        /// 白板连接关闭
        /// </summary>
        public void CloseRemotingWhiteBoard()
        {
            // Switches back to video if the board was on screen, hides the tab, reports the close
            // under the moderator's ID, disconnects and clears the shared flag.
            UiSafeInvoker.ActionOnUI(new CbGeneric(() =>
            {
                if (this.isWhiteBoardWatching)//如果当前白板开启则关闭切换会视频
                {
                    whiteBoardBtn.Background = "#D5D5D5";
                    this.whiteBoardConnecter.Visibility = Visibility.Hidden;
                    this.VideoBtn.Background = "#87CEFA";
                    this.cameraViewbox.Visibility = Visibility.Visible;
                    isWhiteBoardWatching = false;
                }
                this.whiteBoardBtn.Visibility = Visibility.Collapsed;
                IChatUnit unit = chatGroup.GetMember(this.groupExtension.ModeratorID) ?? chatGroup.GetMember(this.loginId);
                VideoPanel pane = (unit.Tag as MultiVideoChatContainer.VideoAllPanel?).Value.videoPanel;
                this.Panel_ChangeState(this.groupExtension.ModeratorID, "关闭电子白板");
                this.whiteBoardConnecter.Disconnect();
                this.groupExtension.IsModeratorWhiteBoardNow = false;
            }));
        }
        /// <summary>
        /// 客户端退出时关闭清理
        /// </summary>
        public void ClearDesktopAndWhiteBoard(bool isDesktop)
        {
            // Only the desktop window is touched, and only when isDesktop is true. The
            // non-short-circuit & evaluates both operands, which gives the same result as && here
            // because neither operand has side effects.
            SOLTADEX.Cpf.UiSafeInvoker.ActionOnUI(new CbGeneric(() =>
            {
                if ((this.bigDeskTopWindow != null) & isDesktop)
                {
                    this.bigDeskTopWindow.Close();
                    this.bigDeskTopWindow = null;
                }
            }));
        }
        #endregion
        #region API
        /// <summary>
        /// #87CEFA is the same colour as the LightSkyBlue the video tab starts with, and it marks
        /// the active tab; the whiteboard tab goes grey and the grid becomes visible again.
        /// </summary>
        public void VideoBtn_Click(object sender, CPF.Input.MouseEventArgs e)
        {
            Border bor = sender as Border;
            bor.Background = "#87CEFA";
            this.whiteBoardBtn.Background = "#D5D5D5";
            this.whiteBoardConnecter.Visibility = Visibility.Hidden;
            this.cameraViewbox.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Shows the board in place of the grid and sets the watching flags so that closing the
        /// board later switches back to video.
        /// </summary>
        public void whiteBoardBtn_Click(object sender, CPF.Input.MouseEventArgs e)
        {
            Border bor = sender as Border;
            bor.Background = "#87CEFA";
            this.VideoBtn.Background = "#D5D5D5";
            this.cameraViewbox.Visibility = Visibility.Hidden;
            this.whiteBoardConnecter.Visibility = Visibility.Visible;
            isDeskTopWatching = false;
            isWhiteBoardWatching = true;
        }
        #endregion

        /// <summary>
        /// Runs on the UI thread. The local panel is matched by member ID; any other ID is looked
        /// up among the remote members, and a member that is missing or has no Tag is silently
        /// skipped.
        /// </summary>
        internal void CameraIndexChange(string destID)
        {
            SOLTADEX.Cpf.UiSafeInvoker.ActionOnUI(new CbGeneric(() =>
            {
                if (destID == this.myselfPanel.ChatUnit.MemberID)
                {
                    this.myselfPanel.CameraIndexChange();
                }
                else
                {
                    List<IChatUnit> others = this.chatGroup.GetOtherMembers();
                    if (others != null)
                    {
                        IChatUnit target = others.Find(x => x.MemberID == destID);
                        if (target != null && target.Tag != null)
                        {
                            ((MultiVideoChatContainer.VideoAllPanel)target.Tag).videoPanel?.CameraIndexChange();
                        }
                    }
                }
            }));
        }
    }
}
