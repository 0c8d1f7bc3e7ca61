using ESBasic;

namespace SOLTADEX.Passive.WhiteBoard
{
    /// <summary>
    /// Converts a document into images, reporting progress and the result by events.
    /// </summary>
    public interface IImageConverter
    {
        /// <summary>
        /// Carries pages done and the total page count.
        /// </summary>
        event CbGeneric<int, int> ProgressChanged;

        event CbGeneric ConvertSucceed;

        event CbGeneric<string> ConvertFailed;

        void ConvertToImage(string originFilePath, string imageOutputDirPath);

        void Cancel();
    }
}
