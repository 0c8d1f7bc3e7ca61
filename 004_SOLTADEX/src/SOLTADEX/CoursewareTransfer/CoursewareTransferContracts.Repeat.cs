/*
 * Defines the data carried by courseware transfer messages. CoursewareTransferParameters
 * round-trips its two paths through PropertySerialization and Base64, so the result can sit inside
 * text. ResDirectoryContract holds a file list with a total size, and DownloadFileContract holds a
 * server directory plus a file path. CoursewareTransferTypes adds three integer message-type codes
 * to BaseInformationTypes.
 */
using System;
using System.Collections.Generic;

namespace SOLTADEX.CoursewareTransfer
{
    [Serializable]
    public class CoursewareTransferParameters
    {
        private string m_fileRelativePath;

        public CoursewareTransferParameters()
        {
        }

        public string FileRelativePath
        {
            get { return m_fileRelativePath; }
            set { m_fileRelativePath = value; }
        }
    
        private string m_serverRelativeDirPath;

        public string ServerRelativeDirPath
        {
            get { return m_serverRelativeDirPath; }
            set { m_serverRelativeDirPath = value; }
        }

        public string Serialize()
        {
            // Serializes this instance as CoursewareTransferParameters bytes, then Base64-encodes
            // them so the result is plain ASCII text that Comment4CoursewareTransfer can append to
            // its marker.
            byte[] buf = PropertySerialization.Serializer.GetInstance().Serialize<CoursewareTransferParameters>(this);
            return Convert.ToBase64String(buf);
        }

        public static CoursewareTransferParameters Deserialize(string base64)
        {
            byte[] buf = Convert.FromBase64String(base64);
            // Decodes the Base64 back to bytes and reads from offset 0. A string that is not valid
            // Base64 makes FromBase64String throw a FormatException.
            return PropertySerialization.Serializer.GetInstance().Deserialize<CoursewareTransferParameters>(buf, 0);
        }
    }

    /// <summary>
    /// 资源目录契约
    /// </summary>
    public class ResDirectoryContract
    {
        private List<string> m_files = new List<string>();
        private int m_totalSize = 0;

        public ResDirectoryContract(List<string> _files, int size)
        {
            // Stores the caller's list itself, replacing the empty default list, so later changes
            // to that list show through Files.
            m_files = _files;
            m_totalSize = size;
        }

        /// <summary>
        /// 相对目录列表
        /// </summary>
        public List<string> Files
        {
            get { return m_files; }
            set { m_files = value; }
        }

        /// <summary>
        /// 整个文件夹的总大小
        /// </summary>
        public int TotalSize
        {
            get { return m_totalSize; }
            set { m_totalSize = value; }
        }
    }

    /// <summary>
    /// 下载资源文件夹的请求
    /// </summary>
    public class DownloadFileContract
    {
        private string m_serverRelativeDir;

        public string ServerRelativeDir
        {
            get { return m_serverRelativeDir; }
            set { m_serverRelativeDir = value; }
        }
        private string m_fileRelativePath;

        public string FileRelativePath
        {
            get { return m_fileRelativePath; }
            set { m_fileRelativePath = value; }
        }
    }

    public partial class CoursewareTransferTypes : SOLTADEX.Communication.Plus.Application.CustomizeInfo.BaseInformationTypes
    {
        /// <summary>
        /// Like the other two codes, this stays 0 until it is assigned.
        /// </summary>
        private int m_reqDirectoryInfo;

        /// <summary>
        /// Chains to the int-taking constructor with -300.
        /// </summary>
        public CoursewareTransferTypes() : this(-300)
        {
            
        }

        public int ReqDirectoryInfo
        {
            get { return m_reqDirectoryInfo; }
            set { m_reqDirectoryInfo = value; }
        }
        private int m_downloadFiles;

        public int DownloadFiles
        {
            get { return m_downloadFiles; }
            set { m_downloadFiles = value; }
        }
        private int m_fileNotExistNotify;

        public int FileNotExistNotify
        {
            get { return m_fileNotExistNotify; }
            set { m_fileNotExistNotify = value; }
        }
    }
}
