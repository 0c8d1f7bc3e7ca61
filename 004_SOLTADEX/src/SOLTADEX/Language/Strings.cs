namespace SOLTADEX.Language
{
    /// <summary>
    /// The desktop owner's log messages.
    /// </summary>
    internal static class Strings
    {
        public static string PreLoadScreenCaptureFail
        {
            get { return "Reading the screen scale failed."; }
        }

        public static string CaptureDesktopError
        {
            get { return "Capturing the desktop failed."; }
        }

        public static string StopCaptureDesktopError
        {
            get { return "Starting the desktop capture failed."; }
        }
    }
}
