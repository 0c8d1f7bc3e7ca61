using ESBasic;

namespace SOLTADEX.Passive.WhiteBoard
{
    /// <summary>
    /// Shows progress while a courseware file is converted to images.
    /// </summary>
    public interface IImageConvertPanel
    {
        event CbGeneric Disposed;

        void SetVisiable(bool visiable);

        void ShowTipMessage(string msg, bool progressVisiable);

        /// <summary>
        /// Reports how many pages are done out of the total.
        /// </summary>
        void OnProgressChanged(int pageCount, int totalCount);

        void ShowMessageBox(string msg);
    }
}
