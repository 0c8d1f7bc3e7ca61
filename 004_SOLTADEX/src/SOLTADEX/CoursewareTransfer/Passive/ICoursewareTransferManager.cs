using ESBasic;
using SOLTADEX.Communication.Plus.Application;
using SOLTADEX.Communication.Plus.FileTransceiver;

namespace SOLTADEX.CoursewareTransfer.Passive
{
    /// <summary>
    /// 课件传输管理器。
    /// </summary>
    public interface ICoursewareTransferManager
    {
        /// <summary>
        /// Raised with a string and two bool flags, so subscribe before starting a transfer to
        /// avoid missing it. StartDownload and StartUpload take params arrays, so calling them with
        /// no names passes an empty array, not null.
        /// </summary>
        event CbGeneric<string, bool, bool> SynchronizeCompleted;

        /// <summary>
        /// 取消。
        /// </summary>
        void Cancel();

        /// <summary>
        /// 初始化。不能多次初始化。
        /// </summary>
        /// <param name="serverRelativeDir">服务器的相对路径</param>
        /// <param name="serverToken">服务器的Token</param>
        /// <param name="view"></param>
        void Initialize(string serverRelativeDir, string serverToken, ICoursewareTransferView view);

        /// <summary>
        /// 开始下载。
        /// </summary>
        /// <param name="currentDir"></param>
        /// <param name="fileNames">文件名</param>
        void StartDownload(string currentDir, params string[] fileNames);

        /// <summary>
        /// 开始上传。
        /// </summary>
        /// <param name="filesPath">文件的绝对路径</param>
        void StartUpload(params string[] filesPath);

        /// <summary>
        /// 开始下载。
        /// </summary>
        /// <param name="currentDir"></param>
        /// <param name="fileUrl">文件的Url。例如：http://downloads.example/Installation/demo.zip</param>
        void StartDownloadUrl(string currentDir, string fileUrl);
    }
}
