/*
 * Carries a download request: the folder relative to the serving root and the file path within it,
 * which CoursewarePathProvider.HandleInformation deserializes and joins under its root.
 */
using System.Runtime.CompilerServices;

namespace SOLTADEX.CoursewareTransfer
{
    public class DownloadFileContract
    {
        public DownloadFileContract(string serverRelativeDir, string fileRelativePath)
        {
            this.ServerRelativeDir = serverRelativeDir;
            this.FileRelativePath = fileRelativePath;
        }

        private string serverRelativeDir;
        private string fileRelativePath;

        /// <summary>
        /// The parameterless form leaves both paths null. The two-argument constructor sets them
        /// through the properties.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DownloadFileContract()
        {
        }

        public string ServerRelativeDir
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.serverRelativeDir; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.serverRelativeDir = value; }
        }

        public string FileRelativePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.fileRelativePath; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.fileRelativePath = value; }
        }
    }
}
