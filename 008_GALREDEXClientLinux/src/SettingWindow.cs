/*
 * Lets the user pick a camera, microphone and speaker, and stores the choices on the multimedia
 * manager singleton. InitializeComponent builds the layout with named combo boxes. SetComponent
 * runs only outside design mode: it finds those boxes by name, fills them with device lists and
 * preselects the entries that match the manager's current indexes. The confirm button turns each
 * selected list position back into a device Index, tells the main window if the camera changed,
 * and closes the window.
 */
using CPF.Controls;
using CPF.Drawing;
using CPF;
using SOLTADEX.Passive;
using SOLTADEX.Tools;
using System;
using System.Collections.Generic;

namespace GALREDEX.ClientLinux
{   
    /// <summary>
    /// 设备选择
    /// </summary>
    public class SettingWindow : Window
    {
        private ComboBox ComboBox_camera;
        private ComboBox ComboBox_mic;
        private ComboBox ComboBox_speaker;
        private IMultimediaManager multimediaManager = MultimediaManagerFactory.GetSingleton();

        /// <summary>
        /// Captured before any edit so button_setClick can tell whether the camera choice changed.
        /// </summary>
        private int defaultCameraIndex;//默认摄像头索引
        private IList<CameraInformation> cameras;
        private IList<MicrophoneInformation> microphones;
        private IList<SpeakerInformation> speakers;

        protected override void InitializeComponent()
        {
            this.LoadStyleFile("res://GALREDEX.ClientLinux/Stylesheet1.css", false);//加载自定义外观
            Title = "设备选择";
            MinHeight = 220;
            MinWidth = 430;
            MaxHeight = 220;
            MaxWidth = 430;
            Height = 220;
            Width = 430;

            this.Background = null;//必须设置为透明，由框架来设置
            this.Children.Add(new Panel()
            {
                Size = SizeField.Fill,
                Children =
                {
                    this.Children.Add(new Grid(){
                        Size = SizeField.Fill,
                        ClipToBounds = true,
                        MarginTop = 10,
                        Children =
                {
                    new StackPanel()
                    {
                        Size = SizeField.Fill,
                        Orientation = Orientation.Vertical,
                        MarginTop = 10,
                        MarginBottom = 10,
                        MarginLeft = 10,
                        MarginRight = 10,
                        Children =
                        {
                            new StackPanel()
                            {
                                Size = SizeField.Fill,
                                Orientation = Orientation.Horizontal,
                                MarginTop = 5,
                                MarginBottom = 5,
                                MarginLeft = 10,
                                MarginRight = 10,
                                Children =
                                {
                                    new TextBlock(){
                                        Text = "摄像头",
                                        MarginLeft = 10,
                                        MarginRight = 10,
                                    },
                                    new ComboBox(){
                                        Name = "ComboBox_camera",
                                        PresenterFor = this,
                                        SelectedValuePath = "Index",
                                        Width = 320,
                                        Height = 23

                                    }
                                }
                            },
                            new StackPanel()
                            {
                                Size = SizeField.Fill,
                                Orientation = Orientation.Horizontal,
                                MarginTop = 5,
                                MarginBottom = 5,
                                MarginLeft = 10,
                                MarginRight = 10,
                                Children =
                                {
                                    new TextBlock(){
                                        Text = "麦克风",
                                        MarginLeft = 10,
                                        MarginRight = 10,
                                    },
                                    new ComboBox(){
                                        Name = "ComboBox_mic",
                                        PresenterFor = this,
                                        SelectedValuePath = "Index",
                                        Width = 320,
                                        Height = 23
                                    }
                                }
                            },
                            new StackPanel()
                            {
                                Size = SizeField.Fill,
                                Orientation = Orientation.Horizontal,
                                MarginTop = 5,
                                MarginBottom = 5,
                                MarginLeft = 10,
                                MarginRight = 10,
                                Children =
                                {
                                    new TextBlock(){
                                        Text = "扬声器",
                                        MarginLeft = 10,
                                        MarginRight = 10
                                    },
                                    new ComboBox(){
                                        Name="ComboBox_speaker",
                                        PresenterFor = this,
                                        SelectedValuePath = "Index",
                                        Width = 320,
                                        Height = 23
                                    }
                                }
                            }
                        }
                    },
                    new Button()
                    {
                        Content = "确定",
                        Commands =
                        {
                            {"MouseDown", (s,e)=>{
                                button_setClick();
                            } }
                        },
                        Height = 30,
                        Width = 60,
                        MarginTop = 120,
                        MarginRight = 20
                    }
                } })
                }
            }.Apply(x => this.Children.Add(new WindowFrame(this, x))));

            if (!DesignMode)
            {
                this.SetComponent();
            }
        }

        private void SetComponent()
        {
            this.ComboBox_camera = FindPresenterByName<ComboBox>("ComboBox_camera");
            this.ComboBox_mic = FindPresenterByName<ComboBox>("ComboBox_mic");
            this.ComboBox_speaker = FindPresenterByName<ComboBox>("ComboBox_speaker");



            this.defaultCameraIndex = this.multimediaManager.CameraDeviceIndex;

            this.cameras = Camera.GetCameras();
            // Each combo box lists the device objects themselves, so SelectedIndex is a list
            // position and not the device's own Index.
            this.ComboBox_camera.Items = (System.Collections.IList)this.cameras;
            if (this.cameras.Count > 0)
            {
                foreach (CameraInformation cam in this.cameras)
                {
                    if (cam.Index == this.defaultCameraIndex)
                    {
                        // The device Index is mapped to its list position. If no device matches,
                        // SelectedIndex is left as it was.
                        this.ComboBox_camera.SelectedIndex = this.cameras.IndexOf(cam);
                    }
                }
            }




            this.microphones = SoundDevice.GetMicrophones();
            this.ComboBox_mic.Items = (System.Collections.IList)this.microphones;
            if (this.microphones.Count > 0)
            {
                foreach (MicrophoneInformation mic in this.microphones)
                {
                    if (mic.Index == this.multimediaManager.MicrophoneDeviceIndex)
                    {
                        this.ComboBox_mic.SelectedIndex = this.microphones.IndexOf(mic);
                    }
                }
            }

            this.speakers = SoundDevice.GetSpeakers();
            this.ComboBox_speaker.Items = (System.Collections.IList)this.speakers;
            if (this.speakers.Count > 0)
            {
                foreach (SpeakerInformation sp in this.speakers)
                {
                    if (sp.Index == this.multimediaManager.SpeakerIndex)
                    {
                        this.ComboBox_speaker.SelectedIndex = this.speakers.IndexOf(sp);
                    }
                }
            }
        }

        public SettingWindow()
        {
            this.Closing += LoginWindow_Closing;
        }

        private void LoginWindow_Closing(object sender, ClosingEventArgs e)
        {
        }

        protected override void OnInitialized()
        {
            base.OnInitialized();
        }
        private void button_setClick()
        {
            int cameraDeviceIndex = this.ComboBox_camera.SelectedIndex;
            int micDeviceIndex = this.ComboBox_mic.SelectedIndex;
            int speakerDeviceIndex = this.ComboBox_speaker.SelectedIndex;

            // A SelectedIndex of -1 (nothing chosen) is stored as -1. Otherwise the list position
            // is mapped back to the device Index: with cameras whose Index values are 0 and 2,
            // choosing the second item stores 2.
            this.multimediaManager.CameraDeviceIndex = (cameraDeviceIndex == -1 ? -1 : this.cameras[cameraDeviceIndex].Index);
            this.multimediaManager.MicrophoneDeviceIndex = (micDeviceIndex == -1 ? -1 : this.microphones[micDeviceIndex].Index);
            this.multimediaManager.SpeakerIndex = (speakerDeviceIndex == -1 ? -1 : this.speakers[speakerDeviceIndex].Index);
            this.ComboBox_camera.IsEnabled = false;
            this.ComboBox_mic.IsEnabled = false;
            this.ComboBox_speaker.IsEnabled = false;

            // Compares against the index captured in SetComponent, so the main window is told only
            // about a real camera change.
            if (this.defaultCameraIndex != this.multimediaManager.CameraDeviceIndex)
            {
                // Relies on Program.MainWindow, which is assigned only after login succeeds.
                Program.MainWindow.SendCameraIndexChange();
            }

            this.Close();
        }
    }
}
