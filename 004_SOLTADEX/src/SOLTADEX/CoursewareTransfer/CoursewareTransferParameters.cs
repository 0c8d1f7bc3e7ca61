/*
 * Holds the two relative paths carried in a transfer comment and converts itself to and from
 * base64 text through the shared Serializer instance.
 */
using System;
using ESBasic;
using System.Runtime.CompilerServices;
using PropertySerialization;

namespace SOLTADEX.CoursewareTransfer
{
    [Serializable]
    public class CoursewareTransferParameters
    {
        private string fileRelativePath;
        private string serverRelativeDirPath;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CoursewareTransferParameters()
        {
        }

        /// <summary>
        /// Path relative to ServerRelativeDirPath; RequestHandler appends it after that directory
        /// under the local root.
        /// </summary>
        public string FileRelativePath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.fileRelativePath; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.fileRelativePath = value; }
        }

        public string ServerRelativeDirPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.serverRelativeDirPath; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.serverRelativeDirPath = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Serialize()
        {
            byte[] data = Serializer.GetInstance().Serialize<CoursewareTransferParameters>(this);
            // Base64 lets the binary serializer output travel inside a text comment. Deserialize
            // reverses both steps, reading from offset 0.
            return Convert.ToBase64String(data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static CoursewareTransferParameters Deserialize(string base64)
        {
            // Throws FormatException when the text is not valid base64.
            byte[] data = Convert.FromBase64String(base64);
            return Serializer.GetInstance().Deserialize<CoursewareTransferParameters>(data, 0);
        }
    }
}
