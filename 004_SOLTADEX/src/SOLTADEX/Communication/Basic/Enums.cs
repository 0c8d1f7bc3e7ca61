using SOLTADEX.Communication.Basic.Engine.Tcp.StriveServer;
using SOLTADEX.Contracts;
using System;
using System.Runtime.InteropServices;

namespace SOLTADEX.Communication.Basic
{
    /// <summary>
    /// Pack = 1 removes padding, so the layout is 4 + 16 + 1024 + 4 + 4 = 1052 bytes and must match
    /// the native struct exactly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MW_DEVICE_INFO_CTX
    {
        public UInt32 uiPID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] ucSerialNum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1024)]
        public byte[] ucDevPath;
        public UInt32 uiProtocol;
        public UInt32 uiLocationID;
    }

    /// <summary>
    /// Packed size is 4 + 16 + 4×5 + 1 + 1 + 2 = 44 bytes. Changing any field shifts every field
    /// after it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MW_DEVICE_ALL_ITEM_INFO
    {
        public UInt32 PID;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public byte[] SN;
        public UInt32 produce_date;  //生产日期  unix时间戳
        public UInt32 all_capacity;  //全部存储容量大小
        public UInt32 free_capacity; //可用存储容量大小
        public UInt32 version;
        public uint update_code;
        public byte status;  //设备安死状态
        public byte update_ctrl_code; //升级码控制码
        public ushort reserved;
    };

    /// <summary>
    /// Packed size is 4 + 4 + 2 + 1 + 1 = 12 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MW_DEVICE_STATUS
    {
        public UInt32 uiSysTime;
        public UInt32 uiSysStatus;
        public Int16 usReserved;
        public byte ucLoginStatus;
        public byte ucLedStatus;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MW_UPDADE_FILE_CTX
    {
        public MW_FILE_PROPERTY stFileProperty;
        /// <summary>
        /// pData must point to memory that stays valid for as long as native code is using this
        /// struct.
        /// </summary>
        public IntPtr pData;
        public Int32 uiDateSize;
    }
}

namespace SOLTADEX
{
    public enum AudioCodecType
    {
        /// <summary>
        /// Speex is 0, so a default-initialised value means Speex, not None.
        /// </summary>
        Speex, AAC, None
    }

    /// <summary>
    /// Quality level enums.
    /// </summary>
    public enum EncodingQuality
    {
        /// <summary>
        /// Low quality.
        /// </summary>
        Low = 10,

        /// <summary>
        /// Middle  quality.
        /// </summary>
        Middle = 6,

        /// <summary>
        /// High   quality.
        /// </summary>
        High = 3,
    }

    public enum MultimediaDeviceType
    {
        Camera,
        Microphone,
        Desktop,

        /// <summary>
        /// 白板
        /// </summary>
        WhiteBoard,

        /// <summary>
        /// 短消息
        /// </summary>
        ShortMessage,
    }

    /// <summary>
    /// The values equal the angle in degrees and can be used directly as degrees.
    /// </summary>
    public enum RotateAngle
    {
        R0 = 0,
        R90 = 90,
        R180 = 180,
        R270 = 270
    }

    /// <summary>
    /// H265 takes 3 implicitly. No member has the value 1, so casting 1 gives an unnamed value.
    /// </summary>
    public enum VideoCodecType
    {
        None /*就是不压缩，用于存储视频*/,
        H264New = 2,
        H265
    }
}

namespace SOLTADEX.Communication.Basic
{
    /// <summary>
    /// 客户类型
    /// </summary>
    public enum ClientType
    {
        /// <summary>
        /// 服务器端本身的类型
        /// </summary>
        ServerSide = 0,

        /// <summary>
        /// Windows and .NET
        /// </summary>
        DotNET = 1,

        /// <summary>
        /// 安卓机器
        /// </summary>
        Android,

        /// <summary>
        /// Web浏览器客户端
        /// </summary>
        WebSocket,

        /// <summary>
        /// 苹果机器
        /// </summary>
        IOS,
        Mac,

        /// <summary>
        /// 不同平台
        /// </summary>
        Xamarin,

        WebSocket_SSL,

        //微信小程序
        WxSocket,

        Linux,

        /// <summary>
        /// Members after DotNET are numbered implicitly, ending at Others = 10. Inserting a member
        /// anywhere above renumbers everything after it.
        /// </summary>
        Others,
    }

    public enum ActionTypeOnChannelIsBusy
    {
        Continue = 0,
        Discard = 1,
        // The broadcast contract's default; the senders treat every value but Discard as Continue.
        Jucdge = 2
    }

}
