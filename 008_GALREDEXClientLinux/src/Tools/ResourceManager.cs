namespace GALREDEX.ClientLinux.Tools
{
    public class ResourceManager
    {
        /// <summary>
        /// Created by the static initializer before first use. Code elsewhere must go through this
        /// property because the constructor is private.
        /// </summary>
        public static ResourceManager Singleton { get; } = new ResourceManager();

        /// <summary>
        /// The microphone has five images: enabled, disabled, open, closed and the state drawn by
        /// micFail.png.
        /// </summary>
        public string MicEnableImage { get; private set; }
        public string MicDisableImage { get; private set; }
        public string MicOpenImage { get; private set; }
        public string MicCloseImage { get; private set; }
        public string MicUselessImage { get; private set; }

        /// <summary>
        /// CameraEnableImage points to lowercase cameraNor.png, while the open and closed files
        /// start with an uppercase letter. Each path must match its embedded file name exactly.
        /// </summary>
        public string CameraOpenImage { get; private set; }
        public string CameraCloseImage { get; private set; }
        public string CameraEnableImage { get; private set; }

        public string SpeakerOpenImage { get; private set; }
        public string SpeakerCloseImage { get; private set; }

        public string DesktopOpenImage { get; private set; }
        public string DesktopCloseImage { get; private set; }
        /// <summary>
        /// Desktop sharing has a third image besides open and closed, loaded from FullScreen.png.
        /// </summary>
        public string DesktopFullScreenImage { get; private set; }

        public string WhiteBoardOpenImage { get; private set; }
        public string WhiteBoardCloseImage { get; private set; }

        public string RecordStartImage { get; private set; }
        public string RecordStopImage { get; private set; }

        private ResourceManager()
        {
            // Each path names the GALREDEX.ClientLinux assembly and its Resources folder, and must
            // match where the image files are embedded.
            this.MicEnableImage = "res://GALREDEX.ClientLinux/Resources/micNor.png";
            this.MicDisableImage = "res://GALREDEX.ClientLinux/Resources/micDis.png";
            this.MicOpenImage = "res://GALREDEX.ClientLinux/Resources/micSelect.png";
            this.MicCloseImage = "res://GALREDEX.ClientLinux/Resources/micNoSelect.png";
            this.MicUselessImage = "res://GALREDEX.ClientLinux/Resources/micFail.png";

            this.CameraOpenImage = "res://GALREDEX.ClientLinux/Resources/CameraSelect.png";
            this.CameraCloseImage = "res://GALREDEX.ClientLinux/Resources/CameraNoSelect.png";
            this.CameraEnableImage = "res://GALREDEX.ClientLinux/Resources/cameraNor.png";

            this.SpeakerOpenImage = "res://GALREDEX.ClientLinux/Resources/SpeakerSelect.png";
            this.SpeakerCloseImage = "res://GALREDEX.ClientLinux/Resources/SpeakerNoSelect.png";

            this.DesktopOpenImage = "res://GALREDEX.ClientLinux/Resources/DesktopSelect.png";
            this.DesktopCloseImage = "res://GALREDEX.ClientLinux/Resources/DesktopNoSelect.png";
            this.DesktopFullScreenImage = "res://GALREDEX.ClientLinux/Resources/FullScreen.png";

            this.WhiteBoardOpenImage = "res://GALREDEX.ClientLinux/Resources/WhiteBoardSelect.png";
            this.WhiteBoardCloseImage = "res://GALREDEX.ClientLinux/Resources/WhiteBoardNoSelect.png";

            // The recording pair switches between StartRecord.png and StopRecord.png.
            this.RecordStartImage = "res://GALREDEX.ClientLinux/Resources/StartRecord.png";
            this.RecordStopImage = "res://GALREDEX.ClientLinux/Resources/StopRecord.png";
        }
    }
}
