/*
 * Shows a fixed-size login form for a room number, an account and a password, and connects the
 * shared multimedia manager when the user confirms. A click on the button runs Login_Btn_Click,
 * which checks the input and then calls Login. Login sets the camera, sound-device and encoding
 * options, initializes the manager against the server named in app settings, hides the window and
 * raises loginSuccess with the room number. Closing this window disposes the manager, so the
 * window is hidden rather than closed once login succeeds.
 */
using CPF;
using CPF.Controls;
using SOLTADEX.Contracts;
using SOLTADEX.Cpf;
using SOLTADEX.Passive;
using SOLTADEX.Tools;
using GALREDEX.ClientLinux.Tools;
using System;
using System.Configuration;
using System.Drawing;

namespace GALREDEX.ClientLinux
{
    public class LoginWindow : Window
    {
        /// <summary>
        /// These fields stay null until SetComponent fills them by name after the visual tree is
        /// built, which is skipped in design mode.
        /// </summary>
        private ElTextBox roomNumber;
        private ElTextBox loginId;
        private ElTextBox loginPassword;
        private IMultimediaManager multimediaManager;

        /// <summary>
        /// Raised once Initialize has returned without throwing, with the room text exactly as
        /// typed (not trimmed).
        /// </summary>
        public event ESBasic.CbGeneric<string> loginSuccess;
        protected override void InitializeComponent()
        {
            this.LoadStyleFile("res://GALREDEX.ClientLinux/Stylesheet1.css");
            this.Title = "OVCS视频会议系统2023";
            this.MinHeight = 240;
            this.MinWidth = 350;
            this.MaxHeight = 240;
            this.MaxWidth = 350;
            this.Background = null;
            this.Children.Add(
                new WindowFrame(this,
                    new Panel()
                    {
                        Size = SizeField.Fill,
                        Children =
                        {
                        new Grid()
                        {
                            Size = SizeField.Fill,
                            ClipToBounds = true,
                            MarginTop = 30,

                            RowDefinitions =
                            {
                                new RowDefinition(){Height=GridLength.Auto},
                                new RowDefinition(){Height=GridLength.Auto},
                                new RowDefinition(){Height=GridLength.Auto},
                                new RowDefinition(){Height=GridLength.Star},
                            },
                            Children =
                            {
                                new StackPanel    //房间号
                                {
                                    PresenterFor=this,
                                    Orientation = Orientation.Horizontal,
                                    Children =
                                    {
                                        new Label
                                        {

                                            PresenterFor=this,
                                            Text = "房间号：",
                                             Width=75,
                                             FontSize=15
                                          },

                                        new ElTextBox
                                        {
                                            Height = 25,
                                            FontSize = 15,
                                            Name = "roomNumber",
                                            PresenterFor=this,
                                            Text = "R001",
                                            Width = 120,
                                            AcceptsReturn = false,
                                            Background = CPF.Drawing.Color.White,
                                            BorderFill = CPF.Drawing.Color.LightGray,
                                            BorderThickness = "1",
                                            BorderType=BorderType.BorderThickness
                                        },
                                    },
                                    Attacheds = { { Grid.RowIndex, 0 } },    //将此元素放置于第一行
                                },
                                new StackPanel    //登录账户
                                {
                                    MarginTop=10,
                                    Orientation = Orientation.Horizontal,
                                    Children =
                                    {
                                        new Label
                                        {
                                            PresenterFor=this,
                                            Text = "登录账号：",
                                             Width=75,
                                             FontSize=15
                                           },

                                        new ElTextBox
                                        {

                                            Height = 25,
                                            PresenterFor=this,
                                            Name = "loginId",
                                            Text = "aa03",
                                            Width = 120,
                                            FontSize=15,
                                            AcceptsReturn = false,
                                            Background = CPF.Drawing.Color.White,
                                            BorderFill = CPF.Drawing.Color.LightGray,
                                            BorderThickness = "1",
                                            BorderType=BorderType.BorderThickness
                                        },
                                    },
                                    Attacheds = { { Grid.RowIndex, 1 } },
                                },

                                new StackPanel   //登录密码
                                {
                                    MarginTop=10,
                                    Orientation = Orientation.Horizontal,
                                    Children =
                                    {
                                        new Label
                                        {
                                            PresenterFor=this,
                                            Text = "登录密码：",
                                             Width=75,
                                            FontSize=15
                                            },

                                        new ElTextBox
                                        {

                                            PresenterFor=this,
                                            Name = "loginPassword",
                                            Width = 120,
                                            FontSize=15,
                                            PasswordChar='*',
                                            AcceptsReturn = false,
                                            Background = CPF.Drawing.Color.White,
                                            BorderFill = CPF.Drawing.Color.LightGray,
                                            BorderThickness = "1",
                                            BorderType=BorderType.BorderThickness
                                        },
                                    },
                                    Attacheds = { { Grid.RowIndex, 2 } },
                                },

                                new Button
                                {
                                    Content = "确定",
                                    Width = 65,
                                    Height = 30,
                                    MarginRight = 70,
                                    MarginBottom = 60,
                                     Commands =
                                    {
                                       { nameof(MouseDown),(s, e) => Login_Btn_Click() },

                                    },
                                    Attacheds = { { Grid.RowIndex, 3 } },
                                }
                            }
                        }
                        }
                    }));

            if (!DesignMode)
                SetComponent();
        }



        /// <summary>
        /// The strings here must match the Name values given in InitializeComponent, or the lookups
        /// fail.
        /// </summary>
        private void SetComponent()
        {
            roomNumber = this.FindPresenterByName<ElTextBox>("roomNumber");
            loginId = this.FindPresenterByName<ElTextBox>("loginId");
            loginPassword = this.FindPresenterByName<ElTextBox>("loginPassword");

        }


        #region 构造函数
        public LoginWindow(CustomizeHandler _customizeHandler, IMultimediaManager _multimediaManager)
        {
            // The paint helper is set before any SOLTADEX video control is drawn.
            SOLTADEX.GlobalUtil.SetPaintHelper(SOLTADEX.Cpf.CpfPaintHelper.Singleton);

            this.customizeHandler = _customizeHandler;
            this.multimediaManager = _multimediaManager;
            // Because of this handler, any close of the login window disposes the manager that
            // MainWindow later uses.
            this.Closing += new EventHandler<ClosingEventArgs>(LoginWindow_Closing);
        }

        private void LoginWindow_Closing(object sender, ClosingEventArgs e)
        {
            this.multimediaManager.Dispose();
        }
        #endregion

        private void Login()
        {
           // Camera 0 is used at 640x480, and the microphone and speaker are the first ones the
           // device helpers report as available.
           multimediaManager.CameraVideoSize = new System.Drawing.Size(640, 480);
            multimediaManager.CameraDeviceIndex = 0;

          
            multimediaManager.MicrophoneDeviceIndex = SOLTADEX.Tools.SoundDevice.GetFirstAvailableMicrophoneIndex();

            multimediaManager.SpeakerIndex = SOLTADEX.Tools.SoundDevice.GetFirstAvailableSpeakerIndex();


            // Desktop and camera share the same limits: at most 15 frames per second at encode
            // quality 18.
            multimediaManager.MaxDesktopFrameRate = 15;
            multimediaManager.DesktopEncodeQuality = 18;
            multimediaManager.MaxCameraFrameRate = 15;
            multimediaManager.CameraEncodeQuality =18;
            multimediaManager.Advanced.AudioMixedStrategy = AudioMixedStrategy.TwoChannelsMix;
            multimediaManager.Advanced.AutoAdjustCameraOutputSize = true;


            // ServerIP and SoltadexPort come from app settings; a missing or non-numeric port makes
            // int.Parse throw into the caller's catch.
            multimediaManager.Initialize(loginId.Text,
                                                                                         loginPassword.Text,
                                                                                         ConfigurationManager.AppSettings["ServerIP"],
                                                                                         int.Parse(ConfigurationManager.AppSettings["SoltadexPort"]));


            Program.TestLogger.LogWithTime("multimediaManager初始化成功");

            // The window is hidden, not closed, so LoginWindow_Closing does not dispose the
            // manager handed on to subscribers.
            this.Hide();
            this.loginSuccess?.Invoke(roomNumber.Text);
        }
        protected override void OnInitialized()
        {
            base.OnInitialized();
        }

        #region 登录
        private void Login_Btn_Click()
        {
            try
            {
                // An empty or all-space room number returns silently, with no message.
                if (roomNumber.Text.Trim() == "")
                    return;
                // The limit is checked on the trimmed text: a 22-character account shows the
                // message, while 21 characters go on to Login with the untrimmed text.
                if (loginId.Text.Trim().Length > 21)
                {
                    CPF.Controls.MessageBox.Show("登录账号的长度不能超过21");
                    return;
                }
                Login();
            }
            catch (Exception ex)
            {
                // Errors from Login, such as a bad port or a failed Initialize, are shown and
                // logged, and the window stays open for another attempt.
                CPF.Controls.MessageBox.Show(ex.Message + " - " + ex.StackTrace);
                Console.WriteLine(ex.Message + " - " + ex.StackTrace);
            }



        }
       
            private CustomizeHandler customizeHandler;
        #endregion
    }
}
