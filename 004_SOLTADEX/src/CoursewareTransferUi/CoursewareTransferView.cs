/*
 * Turns courseware file-transfer callbacks into messages for one browser client, sent through the
 * ImageConvertPanel passed to the constructor. Each sending method builds a contract, stamps it
 * with the panel's owner ID, and passes it to the panel's SendContract with a fixed command code:
 * 159 for completion, 160 for interruption, 161 for visibility, 162 for per-file progress and 163
 * for overall progress. Nothing is queued, so a contract leaves in the same call that reports the
 * event. Interruptions are also written to the logger.
 */
using System.Collections.Generic;
using SOLTADEX.Passive;
using static SOLTADEX.GlobalUtil;
using SOLTADEX.Passive.WhiteBoard;
using SOLTADEX.Service4Web;
namespace CoursewareTransferUi
{
    internal class CoursewareTransferView : SOLTADEX.CoursewareTransfer.Passive.ICoursewareTransferView
    {
        /// <summary>
        /// This panel supplies both the owner ID and the only send path, so it must be non-null
        /// before any sending method is called.
        /// </summary>
        private ImageConversion.ImageConvertPanel imageConvertPanel;
        private ESBasic.Loggers.IAgileLogger logger;
        public event ESBasic.CbGeneric Disposed;
        public event ESBasic.CbGeneric CancelClicked;

        /// <summary>
        /// The browser client's convert panel the contracts go through, and the log for interruptions.
        /// </summary>
        public CoursewareTransferView(ImageConversion.ImageConvertPanel imageConvertPanel, ESBasic.Loggers.IAgileLogger logger)
        {
            this.imageConvertPanel = imageConvertPanel;
            this.logger = logger;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void OnTransferCompleted(string fileName, bool isDownload)
        {
            // The owner ID is read from the panel at send time, not cached here.
            this.imageConvertPanel.SendContract(159, new CoursewareTransferCompletedContract { OwnerID = this.imageConvertPanel.GetOwnerId(), FileName = fileName, IsDownload = isDownload });
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void OnTransferDisruptted(string fileName, string cause)
        {
            TransferDisrupttedContract transferDisrupttedContract = new TransferDisrupttedContract();
            transferDisrupttedContract.OwnerID = this.imageConvertPanel.GetOwnerId();
            transferDisrupttedContract.FileName = fileName;
            transferDisrupttedContract.Cause = cause;
            this.imageConvertPanel.SendContract(160, transferDisrupttedContract);
            // The log entry is written only after SendContract returns, so if the send throws,
            // nothing is logged for this interruption.
            this.logger.LogWithTime("文件（" + fileName + "）传输中断" + cause);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetState4Downloading(string fileName, bool isDownload)
        {
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetVisiable(bool vi)
        {
            CoursewareTransferStateContract coursewareTransferStateContract = new CoursewareTransferStateContract();
            coursewareTransferStateContract.OwnerID = this.imageConvertPanel.GetOwnerId();
            coursewareTransferStateContract.IsVisiabled = vi;
            this.imageConvertPanel.SendContract(161, coursewareTransferStateContract);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ShowFileTransProgress(string fileName, ulong tota, ulong transfered)
        {
            FileTransProgressContract fileTransProgressContract = new FileTransProgressContract();
            fileTransProgressContract.OwnerID = this.imageConvertPanel.GetOwnerId();
            // Total and transferred counts are passed through unchanged and unsigned, and no
            // percentage is computed here; for example, 250 of 1000 goes out as those two numbers.
            fileTransProgressContract.Total = tota;
            fileTransProgressContract.Transfered = transfered;
            this.imageConvertPanel.SendContract(162, fileTransProgressContract);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ShowNewTotalProgress(List<string> fileNames, int newFileIndex, bool isDownload)
        {
            FileTransferTotalProgressContract fileTransferTotalProgressContract = new FileTransferTotalProgressContract();
            fileTransferTotalProgressContract.OwnerID = this.imageConvertPanel.GetOwnerId();
            fileTransferTotalProgressContract.TransferFiles = fileNames;
            // newFileIndex is not checked against the size of fileNames here.
            fileTransferTotalProgressContract.NewFileIndex = newFileIndex;
            fileTransferTotalProgressContract.IsDownload = isDownload;
            this.imageConvertPanel.SendContract(163, fileTransferTotalProgressContract);
        }
    }
}
