using ESBasic;
using System;
using System.Collections.Generic;

namespace SOLTADEX.CoursewareTransfer.Passive
{
    /// <summary>
    /// File names passed to this view exclude their paths, so the same name coming from different
    /// folders looks identical here. Progress totals are UInt64, matching CbFileSendedProgress, so
    /// sizes above 4 GB fit.
    /// </summary>
    public interface ICoursewareTransferView
    {
        event CbGeneric Disposed;

        /// <summary>
        /// 取消事件。
        ///  </summary>
        event CbGeneric CancelClicked;

        /// <summary>
        /// 传输完成。文件名不包括路径。
        /// </summary>
        /// <param name="fileName"></param> 
        /// <param name="isDownload"></param>
        void OnTransferCompleted(string fileName, bool isDownload);

        /// <summary>
        /// 设置状态。
        /// </summary>
        /// <param name="text"></param>
        /// <param name="setProgressVisible"></param>
        void SetState4Downloading(string text, bool setProgressVisible);

        /// <summary>
        /// 设置是否可见。
        /// </summary>
        /// <param name="visiable"></param>
        void SetVisiable(bool visiable);

        /// <summary>
        /// 传输中的进度显示。
        /// </summary>
        /// <param name="projectID"></param>
        /// <param name="total"></param>
        /// <param name="transfered"></param>
        void ShowFileTransProgress(string projectID, UInt64 total, UInt64 transfered);

        /// <summary>
        /// 显示当前已传输文件中的总进度。
        /// </summary>
        /// <param name="transferFiles">正在传输的文件列表，文件名不包括路径</param>
        /// <param name="newFileIndex"></param>
        /// <param name="isDownload"></param>
        void ShowNewTotalProgress(List<string> transferFiles, int newFileIndex, bool isDownload);

        /// <summary>
        /// 中断。
        /// </summary>
        /// <param name="fileName">文件名。不包括路径</param>
        /// <param name="msg"></param>
        void OnTransferDisruptted(string fileName, string msg);
    }
}
