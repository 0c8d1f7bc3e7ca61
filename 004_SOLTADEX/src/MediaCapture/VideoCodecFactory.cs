/*
 * Builds the video encoder and decoder for media capture, taking codec, thread count, GPU use and
 * key-frame spacing from the AdvancedOptions singleton. A static constructor queries the
 * platform's GPUs once and caches a preferred GPU type, which both factory methods pass to the
 * objects they build. When the configured codec type is None, both methods return empty encoder or
 * decoder objects instead of ffmpeg-based ones.
 */
using SOLTADEX.Passive;
using SOLTADEX.Passive.Core;
using System;
using System.Collections.Generic;
using SOLTADEX;
using ESBasic;
using System.Drawing;
using ESBasic.Loggers;
using App.Platform;
using Capture;
using FfmpegEncoding;
using GpuVideoDecoding;

namespace MediaCapture
{
    class VideoCodecFactory
    {
        /// <summary>
        /// Preferred GPU, set once by the static constructor and left as _Unknown when no known GPU
        /// is reported.
        /// </summary>
        static GpuType _GpuType; 

        static VideoCodecFactory()
        {
            _GpuType = GpuType._Unknown; 

            GpuType[] gpus = new GpuType[10];
            // GetGpuCount fills the array and returns how many entries are valid; only that many
            // are read below.
            int count = PlatformLocator.Platform().GetGpuCount(gpus);

            List<GpuType> intelAndNvidia = new List<GpuType>();
            for (int i = 0; i < count; i++)
            {
                if (gpus[i] != GpuType._Unknown)
                {
                    intelAndNvidia.Add(gpus[i]); 
                }
            }

            // NVIDIA wins over any other detected GPU; otherwise the first known GPU in reported
            // order is used, so [Intel, NVIDIA] gives NVIDIA and [Intel] gives Intel.
            if (intelAndNvidia.Contains(GpuType.NVIDIA))
            {
                _GpuType = GpuType.NVIDIA;
            }
            else if (intelAndNvidia.Count > 0)
            {
                _GpuType = intelAndNvidia[0];
            }
        }

        #region must set these 2 value

        internal static IVideoEncoder CreateVideoEncoder(IAgileLogger logger, FrameSourceKind forDesktopOrCamera, System.Drawing.Size frameSize, int srcFps, int targetFps)
        {
            if (AdvancedOptions.GetInstance().VideoCodecType == VideoCodecType.None)
            {
                return new EmptyVideoEncoder(); 
            }

            // Every source kind other than Camera is treated as desktop.
            bool forDesktop = (forDesktopOrCamera != FrameSourceKind.Camera);

            int keyInterval = 1000;
            if (forDesktop)
            {
                // Key-frame spacing is the configured interval multiplied by the maximum frame
                // rate, so an interval of 5 at 15 fps gives 75.
                keyInterval = AdvancedOptions.GetInstance().MaxInterval4DesktopKeyFrame * MultimediaManagerFactory.GetSingleton().MaxDesktopFrameRate;
            }
            else
            {
                keyInterval = AdvancedOptions.GetInstance().MaxInterval4CameraKeyFrame * MultimediaManagerFactory.GetSingleton().MaxCameraFrameRate;
            }

            // Only H264New maps to libx264; every other codec type that is not None maps to
            // h264_qsv.
            FFMpegVCodecType vcodecType = AdvancedOptions.GetInstance().VideoCodecType == VideoCodecType.H264New ? FFMpegVCodecType.libx264 : FFMpegVCodecType.h264_qsv;
            int theadCount = AdvancedOptions.GetInstance().VideoEncodeThreadCount;

            bool gpu = false;
            if (forDesktopOrCamera == FrameSourceKind.Camera)
            {
                gpu = AdvancedOptions.GetInstance().GpuEnabled4EncodeCamera;
            }
            else
            {
                gpu = AdvancedOptions.GetInstance().GpuEnabled4EncodeDesktop;
            }

            // The YUV 4:4:4 preference applies only to desktop sources and is always false for
            // cameras.
            bool yuv444First4Desktop = forDesktop ? AdvancedOptions.GetInstance().Yuv444First4Desktop : false; 
            GpuType gpuType = _GpuType; 
            IVideoEncoder encoder = new FfmpegVideoEncoder(logger, yuv444First4Desktop, gpu, gpuType, vcodecType, theadCount, frameSize, srcFps, targetFps, keyInterval);

            return encoder; 
        }
        
        public static IVideoDecoder CreateVideoDecoder(IAgileLogger logger, Size frameSize, IntPtr outputHwnd)
        {
            if (AdvancedOptions.GetInstance().VideoCodecType == VideoCodecType.None)
            {
                return new EmptyVideoDecoder(); 
            }

            FFMpegVCodecType vcodecType = AdvancedOptions.GetInstance().VideoCodecType == VideoCodecType.H264New ? FFMpegVCodecType.libx264 : FFMpegVCodecType.h264_qsv;
            int theadCount = AdvancedOptions.GetInstance().VideoDecodeThreadCount;
            bool gpu = AdvancedOptions.GetInstance().GpuEnabled4Decode;
            GpuType gpuType = _GpuType;
            // Uses the same codec mapping and cached GPU as the encoder, but takes the
            // decode-specific thread count and GPU flag, and outputs to the given window handle.
            IVideoDecoder decoder = new HardwareVideoDecoder(logger, outputHwnd, gpu, gpuType, vcodecType, theadCount, frameSize);
            return decoder; 
        }
        #endregion
    }
}
