namespace SOLTADEX.Passive.WhiteBoard
{
    /// <summary>
    /// The courseware controller's folder names: a room's courseware folder is the root path, the
    /// room ID and this separator; a converted file's pages lie in a folder named after the file
    /// with ".swf" replaced by the images postfix.
    /// </summary>
    internal static class Constants
    {
        public static readonly string DownloadFolderEndWithSeperator = System.IO.Path.DirectorySeparatorChar.ToString();

        public const string ImagesFolderPostfix = "_images";
    }
}
