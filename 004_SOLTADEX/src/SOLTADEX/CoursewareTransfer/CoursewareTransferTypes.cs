/*
 * Defines the message type codes that the courseware transfer handlers dispatch on, built on
 * BaseInformationTypes.
 */
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
using System.Runtime.CompilerServices;

namespace SOLTADEX.CoursewareTransfer
{
    public partial class CoursewareTransferTypes : BaseInformationTypes
    {
        /// <summary>
        /// All three codes are 0 until assigned. The handlers compare incoming types against them
        /// with ==, so with the defaults left in place a message of type 0 would match each of
        /// them.
        /// </summary>
        private int reqDirectoryInfo;
        private int downloadFiles;
        private int fileNotExistNotify;

        /// <summary>
        /// Public instances always start from key -300, which is passed to the base class through
        /// the private constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CoursewareTransferTypes() : this(-300)
        {
        }

        private CoursewareTransferTypes(int startKey) : base(startKey)
        {
        }

        public int ReqDirectoryInfo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.reqDirectoryInfo; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.reqDirectoryInfo = value; }
        }

        public int DownloadFiles
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.downloadFiles; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.downloadFiles = value; }
        }

        public int FileNotExistNotify
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.fileNotExistNotify; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.fileNotExistNotify = value; }
        }
    }
}
