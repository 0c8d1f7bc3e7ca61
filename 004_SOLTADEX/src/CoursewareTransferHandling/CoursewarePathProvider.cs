/*
 * Serves and receives courseware files inside one local root directory over an attached channel.
 * The TargetDirectory setter normalizes and creates the root, and AttachChannel then subscribes
 * RequestHandler and FileTransCompleted to the channel's file engine, so the root must be set
 * first. HandleQuery lists a folder for ReqDirectoryInfo, HandleInformation answers DownloadFiles
 * by sending the file or a FileNotExistNotify, and RequestHandler accepts incoming files. Each
 * path built from peer input passes IsUnderRoot before the disk is read or written.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using ESBasic.Helpers;
using ESBasic;
using System.Runtime.CompilerServices;
using SOLTADEX.CoursewareTransfer;
using App.Caching.Entries;
using ItkI9cK8K682GxY3DEM;
using InformationHandling;
using jwquhdNga4nhY1lcJiG;
using qdJiRNkWZcnXVXyFMWp;
using Resources;
using PropertySerialization;

namespace CoursewareTransferHandling
{
    class CoursewarePathProvider : IMeetingServer, IConnectionHost
    {
        private CoursewareTransferTypes businessTypes;
        private string localRootPath;
        private ISink channel;
        /// <summary>
        /// 有新文件下载到达时，触发此事件。
        /// </summary>
        public event CbGeneric<string> FileReceived;

        public CoursewareTransferTypes TransferTypes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.businessTypes; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.businessTypes = value; }
        }

        public string TargetDirectory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.localRootPath; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.localRootPath = value;
                //确保为文件夹路径：以“\”或“/”结束。
                while (true)
                {
                    if (!this.localRootPath.EndsWith(FileHelper.GetFilePathSeparatorChar().ToString()))
                    {
                        this.localRootPath += FileHelper.GetFilePathSeparatorChar();

                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
                //确保本地根目录存在。
                if (!Directory.Exists(this.localRootPath))
                {
                    Directory.CreateDirectory(this.localRootPath);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AttachChannel(ISink sink)
        {
            this.channel = sink;
            if (!Directory.Exists(this.localRootPath))
            {
                Directory.CreateDirectory(this.localRootPath);
            }

            this.channel.GetFileEngine().FileRequestReceived += RequestHandler;
            this.channel.GetFileEngine().FileReceivingEvents.FileTransCompleted += FileTransCompleted;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FileTransCompleted(FileTransferEventArgs arg)
        {
            if (this.FileReceived != null)
            {
                this.FileReceived(arg.GetFileName());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RequestHandler(string longID, string token, string key, ulong size, CacheEntry info, string comment)
        {
            CoursewareTransferParameters model = Comment4CoursewareTransfer.Parse(comment);
            if (model == null)
            {
                return;
            }

            // Both relative parts come from the sender's comment and may contain ".." segments,
            // which the next check resolves.
            string localPath = this.localRootPath + FileHelper.GetFilePathSeparatorChar() + model.ServerRelativeDirPath + FileHelper.GetFilePathSeparatorChar() + model.FileRelativePath;
            // Drops requests that leave the root: with root "C:\data\", a directory part ".." and
            // file "x" resolve to "C:\x". A dropped request gets no BeginReceiveFile call.
            if (!this.IsUnderRoot(localPath))
            {
                return;
            }
            FileHelper.EnsureDirectoryExist(localPath);
            this.channel.GetFileEngine().BeginReceiveFile(longID, localPath);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanHandle(int type) { return this.businessTypes.Contains(type); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void HandleInformation(string connectionID, int type, byte[] owner)
        {
            if (type != this.businessTypes.DownloadFiles)
            {
                return;
            }

            DownloadFileContract contract = Serializer.GetInstance().Deserialize<DownloadFileContract>(owner, 0);
            // The resource format string is filled with the root, the server directory, the file
            // path and the separator.
            string filePath = string.Format(ResourceStringDecoder.DecodeResourceString(21016), this.localRootPath, contract.ServerRelativeDir, contract.FileRelativePath, FileHelper.GetFilePathSeparatorChar());
            // A path outside the root gets the same FileNotExistNotify reply as a missing file,
            // carrying only the name part, which ClientSession raises as TextReceived.
            if (!this.IsUnderRoot(filePath) || !File.Exists(filePath))
            {
                string fileName = FileHelper.GetFileNameNoPath(filePath);
                this.channel.GetMessenger().Send(connectionID, this.businessTypes.FileNotExistNotify, Encoding.UTF8.GetBytes(fileName));
                return;
            }

            // The server directory is left empty, so a receiver running RequestHandler places the
            // file under its own root by FileRelativePath alone.
            string comment = Comment4CoursewareTransfer.BuildComment(contract.FileRelativePath, "");
            string fileID;
            this.channel.GetFileEngine().BeginSendFile(connectionID, filePath, comment, out fileID);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] HandleQuery(string connectionID, int type, byte[] owner)
        {
            if (type == this.businessTypes.ReqDirectoryInfo)
            {
                string serverRelativeDir = Encoding.UTF8.GetString(owner);
                // A folder outside the root gets a null answer, as does any other query type.
                string fullPath = string.Format(ResourceStringDecoder.DecodeResourceString(21050), this.localRootPath, serverRelativeDir, FileHelper.GetFilePathSeparatorChar());
                if (!this.IsUnderRoot(fullPath))
                {
                    return null;
                }
                // The ulong total is narrowed to int, so sizes above int.MaxValue bytes do not fit
                // the contract's TotalSize.
                ulong totalSizeL = FileHelper.GetDirectorySize(fullPath);
                List<string> fileList = FileHelper.GetOffspringFiles(fullPath);
                ResDirectoryContract rd = new ResDirectoryContract(fileList, (int)totalSizeL);
                byte[] ret = Serializer.GetInstance().Serialize<ResDirectoryContract>(rd);

                return ret;
            }

            return null;
        }

        /// <summary>
        /// Returns true only when the resolved path starts with the resolved root, compared
        /// ordinally. Because the root ends in a separator, "C:\data2\f" fails against "C:\data\".
        /// Any exception while resolving, as for a null path, gives false.
        /// </summary>
        private bool IsUnderRoot(string path)
        {
            try
            {
                string root = Path.GetFullPath(this.localRootPath);
                return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
