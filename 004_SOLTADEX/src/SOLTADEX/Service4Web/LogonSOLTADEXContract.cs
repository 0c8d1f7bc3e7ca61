using System;
using ESBasic;
using ESBasic.Security;
using System.Security.Cryptography.X509Certificates;
using SOLTADEX.Passive;
using Newtonsoft.Json;

namespace SOLTADEX.Service4Web
{
    /// <summary>
    /// 用户登录时提交的信息
    /// </summary>
    public class LogonSOLTADEXContract: IBaseContract

    {        
        /// <summary>
        /// 虚拟直播间的ID
        /// </summary>
        public String UserID { get; set; }

        /// <summary>
        /// 口令 
        /// </summary>
        public String Password { get; set; }

      

        /// <summary>
        /// 服务器的IP地址
        /// </summary>
        public String ServerIP { get; set; }

        /// <summary>
        /// 服务器端口
        /// </summary>
        public int ServerPort { get; set; }


      

        #region 可配置的参数

        /// <summary>
        /// ID长度，决定了每个用户可以开设max个房间。
        /// </summary>
        public int MaxLengthOfUserID { get; set; } = 5;

        /// <summary>
        /// 日记文件地址。
        /// </summary>
        public String SoltadexLogPath { get; set; } = "SoltadexLog\\";

        /// <summary>
        /// 是否开启用户登录登出的日志
        /// </summary>
        public bool SecurityLogEnabled { get; set; } = false;

        #endregion


        /// <summary>
        /// 渲染视频的宽。
        /// </summary>
        public int CameraVideoWidth { get; set; } = 640;

        /// <summary>
        /// 渲染视频的高。
        /// </summary>
        public int CameraVideoHeight { get; set; } = 480;

        /// <summary>
        /// 最大的视频帧速。
        /// </summary>
        public int MaxCameraFrameRate { get; set; } = 16;
        /// <summary>
        /// 视频编码质量中0.15的原因：用笔记本内置摄像头和笔记本内置麦克风进行测试，进行一对一讲课，一台电脑的上行带宽显示视频在280kbps到350kbps之间；另一台电脑的上行带宽显示视频大约在160kbps.。所以，判断0.15的质量也不算太离谱。
        /// </summary>
        public int CameraEncodeQuality { get; set; }= 15;

        /// <summary>
        /// Like the camera size, rate and quality above, these output and device settings keep
        /// their initializer values unless the caller assigns them; all three device indexes start
        /// at -1, not 0.
        /// </summary>
        public bool OutputVideo { get; set; } = true;
        /// <summary>
        /// 声道模式
        /// </summary>
        public int ChannelMode { get; set; } =3;

        /// <summary>
        /// 即是否设置无声卡设备。
        /// </summary>
        public bool OutputAudio { get; set; } =true;

        /// <summary>
        /// 麦克风编号
        /// </summary>
        public int MicrophoneDeviceIndex { get; set; } = -1;

        /// <summary>
        /// 扬声器。
        /// </summary>
        public int SpeakerIndex { get; set; } =-1;

        /// <summary>
        /// 摄像头，视频输入设备标号。
        /// </summary>
        public int CameraDeviceIndex { get; set; } =-1;

        /// <summary>
        /// 掉线后是否自动重新登录
        /// </summary>
        public bool AutoReconnect { get; set; } =false;

        /// <summary>
        /// 桌面采集的宽。
        /// </summary>
        public int? DesktopWidth { get; set; }

        /// <summary>
        /// 桌面采集的高。
        /// </summary>
        public int? DesktopHeight { get; set; }
       



        /// <summary>
        /// 采集屏幕图像。
        /// </summary>
        public bool OutputDesktop { get; set; }

       

        /// <summary>
        /// Has no initializer, so an unset value stays 0 even when OutputDesktop is true; the same
        /// holds for DesktopIndex and DesktopEncodeQuality.
        /// </summary>
        public float DesktopZoomCoef { get; set; }

        /// <summary>
        /// 输出的显示器的编号
        /// </summary>
        public int DesktopIndex { get; set; }

        /// <summary>
        /// 对采集的桌面编码的质量。
        /// </summary>
        public int DesktopEncodeQuality { get; set; }

      

        /// <summary>
        /// 采集的屏幕位置-起始点X
        /// </summary>
        public int? DesktopX { get; set; }

        /// <summary>
        /// 采集的屏幕位置-起始点Y
        /// </summary>
        public int? DesktopY { get; set; }


        /// <summary>
        /// Also defaults to 0 when unset. DesktopWidth, DesktopHeight, DesktopX and DesktopY are
        /// nullable, so unlike this field they stay null rather than 0 when the caller leaves them
        /// out.
        /// </summary>
        public int AudioMixedStrategy { get; set; }

        /// <summary>
        /// 指定自动调整摄像头的尺寸。
        /// </summary>
        public bool AutoAdjustCameraOutputSize { get; set; }
    }
}
