/*
 * Describes one file entry as a packed 29-byte block: 1+1+2+4+4 bytes of fields and then a fixed
 * 17-byte name.
 */
using System;
using System.Runtime.InteropServices;

namespace SOLTADEX.Communication.Basic
{
    /// <summary>
    ///     文件属性结构定义
    /// </summary>
     [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MW_FILE_PROPERTY
    {
        public Byte ucValidate; //是否有效
        public Byte ucType; //类型(0:文件，1:目录)
        public Int16 usPrivilege; //特权级别
        public UInt32 uiSize; //字节大小
        public UInt32 uiTime; //修改时间
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public Byte[] acName; //名称

        /// <summary>
        ///     向文件设备写时，必须使用这个构造函数,文件名使用Encoding.ASCII.GetBytes来获取字节码
        /// </summary>
        /// <param name="filename">文件名</param>
        public MW_FILE_PROPERTY(string filename)
        {
            ContractRuntime.Bootstrapper.Prepare();

            ucValidate = 0;
            usPrivilege = 0;
            ucType = 0;
            uiSize = 0;
            uiTime = 0;

            acName = new byte[17];
            byte[] byte_filename = System.Text.Encoding.ASCII.GetBytes(filename);
            // Names longer than 17 ASCII bytes make Array.Copy throw. Shorter names leave the
            // remaining bytes zero. Non-ASCII characters become '?'.
            Array.Copy(byte_filename, acName, byte_filename.Length);
        }
    }
}
