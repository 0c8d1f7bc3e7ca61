using CPF;
using CPF.Controls;
using CPF.Design;
using SOLTADEX.Passive.Audio;
using SOLTADEX.Passive.MultiChat;

namespace GALREDEX.ClientLinux
{
    /// <summary>
    /// A member's small tile in the strip under the video grid: camera state, name, microphone
    /// state and loudness, for a member whose video is not in the grid.
    /// </summary>
    [DesignerLoadStyle("res://GALREDEX.ClientLinux/Resource/Stylesheet1.css")]
    public class VideoHidePanel : Control
    {
        private Picture pictureBox_Camera;
        private TextBlock memberName;
        private Picture pictureBox_Mic;
        private ProgressBar decibelProgress;

        private IChatUnit chatUnit;
        private bool isMySelf;

        public VideoHidePanel()
        {
            InitializeComponent();
        }

        protected override void InitializeComponent()
        {
            if (pictureBox_Mic != null)
                return;
            MarginLeft = 2;
            MarginRight = 2;
            Height = 48;
            Width = 150;
            Children.Add(new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Background = "#303030",
                Children =
                {
                    new Picture
                    {
                        Name = "pictureBox_Camera", PresenterFor = this,
                        Width = 20, Height = 20, MarginLeft = 4,
                        Stretch = Stretch.Uniform,
                        Source = Tools.ResourceManager.Singleton.CameraCloseImage,
                    },
                    new TextBlock
                    {
                        Name = "memberName", PresenterFor = this,
                        MarginLeft = 4, Width = 60,
                        Foreground = CPF.Drawing.Color.White, FontSize = 12f,
                    },
                    new Picture
                    {
                        Name = "pictureBox_Mic", PresenterFor = this,
                        Width = 20, Height = 20,
                        Stretch = Stretch.UniformToFill,
                        Source = Tools.ResourceManager.Singleton.MicEnableImage,
                    },
                    new ProgressBar
                    {
                        Name = "decibelProgress", PresenterFor = this,
                        Width = 30, Height = 7, MarginLeft = 4, Maximum = 100,
                    },
                },
            });
            pictureBox_Camera = FindPresenterByName<Picture>("pictureBox_Camera");
            memberName = FindPresenterByName<TextBlock>("memberName");
            pictureBox_Mic = FindPresenterByName<Picture>("pictureBox_Mic");
            decibelProgress = FindPresenterByName<ProgressBar>("decibelProgress");
        }

        public Picture PictureBox_Mic
        {
            get { return pictureBox_Mic; }
        }

        public IChatUnit ChatUnit
        {
            get { return chatUnit; }
        }

        public string MemberID
        {
            get { return chatUnit == null ? null : chatUnit.MemberID; }
        }

        public bool IsMySelf
        {
            get { return isMySelf; }
        }

        /// <summary>
        /// Binds the tile to its member; cameraOpen is the camera state shown at first.
        /// </summary>
        public void Initialize(bool cameraOpen, IChatUnit unit, bool myself)
        {
            chatUnit = unit;
            isMySelf = myself;
            memberName.Text = unit.MemberID;
            cameraVisibilityChange(cameraOpen);
        }

        /// <summary>
        /// Shows whether the member's camera gives video.
        /// </summary>
        public void cameraVisibilityChange(bool cameraOpen)
        {
            pictureBox_Camera.Source = cameraOpen ? Tools.ResourceManager.Singleton.CameraOpenImage : Tools.ResourceManager.Singleton.CameraCloseImage;
            pictureBox_Camera.ToolTip = cameraOpen ? "摄像头：开" : "摄像头：关";
        }

        /// <summary>
        /// The member's loudness; null means silence.
        /// </summary>
        public void SpeakerDecibelDownChange(UserDecibel userdecibel)
        {
            decibelProgress.Value = userdecibel == null ? 0 : userdecibel.Decibel;
        }
    }
}
