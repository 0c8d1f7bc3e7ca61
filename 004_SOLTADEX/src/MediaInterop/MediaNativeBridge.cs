using System;
using System.Runtime.InteropServices;
using SOLTADEX.Passive;
using SOLTADEX.Passive.Core;

namespace MediaInterop
{
    internal class MediaNativeBridge : NativeCodec.INativeVideoCodec
    {
        #region Media

        public void ResetState()
        {
            try
            {
                NativeMethods.DoInitial();

            }
            catch (Exception)
            {
            }
        }

        public IntPtr CreateGpuEncoderWithOptions(bool hasAudio, GpuType gpuType,
            int width, int height, int colorBits, int fps, int bitrate,
            int bitrateMode,
            int iFrameInterval,
            bool enableFrameDrop,
            bool eableCabac)
        {
            return NativeMethods.VideoEncoderOpen(width, height, colorBits, fps, bitrate, bitrateMode, iFrameInterval, enableFrameDrop, eableCabac);
        }

        public IntPtr CreateGpuEncoderForContext(IntPtr sink, GpuType gpuType, int width, int height, int outPixFmt, int colorBits, bool isJpeg, bool isHW)
        {
            return NativeMethods.VideoDecoderOpen2(gpuType, width, height, outPixFmt, colorBits, isJpeg, isHW);
        }

        public int GetGpuCount(GpuType[] queryTypes)
        {
            var ret = GpuCatalog.VideoDecoderGetSupportedCodecTypes();
            var num = ret.Count;
            for (int i = 0; i < num; i++)
            {
                queryTypes[i] = ret[i];
            }

            return num;
        }

        public void CloseDevice(IntPtr wndHandle)
        {
        }

        public void SetResolution(IntPtr render, int x, int y, int cx, int cy)
        {
        }

        public void LinkContexts(IntPtr parent, IntPtr render)
        {
        }

        public int GetVersion()
        {
            return 0;
        }

        public IntPtr CreateEncoder(int width, int height, int colorBits, int fps, int bitrate, int bitrateMode, int iFrameInterval, bool enableFrameDrop, bool eableCabac)
        {
            return NativeMethods.VideoEncoderOpen(width, height, colorBits, fps, bitrate, bitrateMode, iFrameInterval, enableFrameDrop, eableCabac);
        }

        public void DestroyEncoder(IntPtr encoder)
        {
            NativeMethods.VideoEncoderClose(encoder);
        }

        public bool EncodeFrame(IntPtr encoder, byte[] image, int fps, bool forceKeyFrame, byte[] outputBuffer, ref int outLen)
        {
            return NativeMethods.VideoEncodeRGBA32(encoder, image, fps, forceKeyFrame, outputBuffer, ref outLen);
        }

        public bool DecodeFrame(IntPtr encoder, byte[] image, int fps, bool forceKeyFrame, byte[] outputBuffer, ref int outLen)
        {
            return NativeMethods.VideoEncodeYUV420P(encoder, image, fps, forceKeyFrame, outputBuffer, ref outLen);
        }

        public IntPtr CreateDecoder(int width, int height, int outPixFmt, int colorBits, bool isJpeg, bool isHW)
        {
            return NativeMethods.VideoDecoderOpen(width, height, outPixFmt, colorBits, isJpeg, isHW);
        }

        public IntPtr CreateGpuEncoder(GpuType gpuType, int width, int height, int outPixFmt, int colorBits, bool isJpeg, bool isHW)
        {
            return NativeMethods.VideoDecoderOpen2(gpuType, width, height, outPixFmt, colorBits, isJpeg, isHW);
        }

        public void DestroyDecoder(IntPtr decoder)
        {
            NativeMethods.VideoDecoderClose(decoder);
        }

        public bool DecodeBuffer(IntPtr decoder, byte[] frameData, int frameSize, byte[] outImage, ref int outSize)
        {
            return NativeMethods.VideoDecodeToRGBA32(decoder, frameData, frameSize, outImage, ref outSize);
        }

        public IntPtr CreateEncoderSession(int width, int height, bool useOpenGL, bool isStandalone)
        {
            return NativeMethods.OpenMJpegDecoder(width, height, useOpenGL, isStandalone);
        }

        public bool EncodeWithParams(IntPtr decoder, byte[] frameData, int frameSize, bool requireKeyFrame, byte[] outImage, byte[] auxImage)
        {
            return NativeMethods.DecodeMJpegToRGBA32(decoder, frameData, frameSize, requireKeyFrame, outImage, auxImage);
        }

        public void ReleaseHandle(IntPtr decoder)
        {
            NativeMethods.CloseMJpegDecoder(decoder);
        }

        public void ConvertPlanes(int width, int height, byte[] inYUV, byte[] outRGB, bool useOpenGL, bool useMMX)
        {
            NativeMethods.ConvertYUY2toRGB24(width, height, inYUV, outRGB, useOpenGL, useMMX);
        }

        public void ScaleImage(int width, int height, byte[] inYUV, byte[] outRGBA, byte[] auxData, bool useOpenGL,
            bool useMMX, bool useAlpha)
        {
            NativeMethods.ConvertYUY2toRGBA32(width, height, inYUV, outRGBA, auxData, useOpenGL, useMMX, useAlpha);
        }

        public void CopyAudioSamples(byte[] inYUV, byte[] outRGBA, int width, int height)
        {
           NativeMethods.YUV420PtoRGBA32(inYUV, outRGBA, width, height);
        }

        public void MixAudio(int width, int height, byte[] inRGB, byte[] outYUV)
        {
           NativeMethods.RGBA32toYUV420P(width, height, inRGB, outYUV);
        }

        public void ResampleAudio(int width, int height, byte[] inRGB, byte[] outYUV)
        {
           NativeMethods.RGB24toYUV420P(width, height, inRGB, outYUV);
        }

        public IntPtr CreateTranscoder(int channels, int sampleRate, int quality, int frameSize, bool useVad, bool useMono)
        {
            return NativeMethods.SpeexEncoderInitialize2(channels, sampleRate, quality, frameSize, useVad, useMono);
        }

        public void DisposeTranscoder(IntPtr encoder)
        {
            NativeMethods.SpeexEncoderDispose(encoder);
        }

        public int GetBitrate(IntPtr encoder, byte[] input, byte[] encodedData)
        {
            return NativeMethods.SpeexEncode2(encoder, input, encodedData);
        }

        public IntPtr AllocateBuffer(int sampleRate, int frameSize)
        {
           return NativeMethods.SpeexDecoderInitialize2(sampleRate, frameSize);
        }

        public void FreeBuffer(IntPtr decoder)
        {
           NativeMethods.SpeexDecoderDispose(decoder);
        }

        public void FillBuffer(IntPtr decoder, byte[] encodedData, int dataSize, byte[] outData)
        {
            NativeMethods.SpeexDecode2(decoder, encodedData, dataSize, outData);
        }

        public bool ApplyFlags(bool denoise, bool agc, bool aec, bool vad)
        {
            return NativeMethods.MyAudioAECSetOpitons(8, denoise, agc, aec, vad);
        }

        public AudioDeviceState GetAudioState()
        {
            bool started = NativeMethods.MyAudioAECStart();
            AudioDeviceState state = default(AudioDeviceState);
            state.MicrophoneValid = started ? 1 : 0;
            state.SpeakerValid = started ? 1 : 0;
            return state;
        }

        public bool SetAudioFormat(int playbackDevIdx, int recordDevIdx, uint recordSampleRate)
        {
            return NativeMethods.MyAudioAECSetSoundDevices(playbackDevIdx, recordDevIdx, recordSampleRate);

        }

        public bool BindAudioCallbacks(CbAudioIn onAudioIn, CbAudioOut onRequestAudioOut)
        {
            return NativeMethods.MyAudioAECInit(onAudioIn, onRequestAudioOut);
        }

        public bool IsAudioReady()
        {
            return NativeMethods.MyAudioAECStart();
        }

        public bool IsVideoReady()
        {
            return NativeMethods.MyAudioAECStop();
        }

        public bool IsHardwareAccelerated()
        {
            return NativeMethods.MyAudioAECExit();
        }

        public bool ValidateKey(char[] name)
        {
            return NativeMethods.MyAudioGetInDeviceName(name);

        }

        public bool ValidateLicense(char[] name)
        {
            return NativeMethods.MyAudioGetOutDeviceName(name);

        }

        #endregion

        private class NativeMethods
        {
            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            public static extern void DoInitial();

            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr VideoEncoderOpen(int width, int height, int colorBits,
                int fps, int bitrate, int bitrateMode, int iFrameInterval
                , bool enableFrameDrop, bool eableCabac);

            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            public static extern void VideoEncoderClose(IntPtr encoder);

            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            public static extern bool VideoEncodeRGBA32(IntPtr encoder, byte[] image, int fps, bool forceKeyFrame,
                byte[] outputBuffer, ref int outLen);

            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            public static extern bool VideoEncodeYUV420P(IntPtr encoder, byte[] image, int fps, bool forceKeyFrame,
                byte[] outputBuffer, ref int outLen);

            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr VideoDecoderOpen(int width, int height, int outPixFmt, int colorBits,
               bool isJpeg, bool isHW);
            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr VideoDecoderOpen2(GpuType which, int width, int height, int outPixFmt, int colorBits,
                bool isJpeg, bool isHW);
            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            public static extern void VideoDecoderClose(IntPtr decoder);

            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            public static extern bool VideoDecodeToRGBA32(IntPtr decoder, byte[] frameData, int frameSize,
               byte[] outImage, ref int outSize);

            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr OpenMJpegDecoder(int width, int height, bool useOpenGL, bool isStandalone);

            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            public static extern bool DecodeMJpegToRGBA32(IntPtr decoder, byte[] frameData, int frameSize,
                bool requireKeyFrame, byte[] outImage, byte[] auxImage);

            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            public static extern void CloseMJpegDecoder(IntPtr decoder);

            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            public static extern void ConvertYUY2toRGB24(int width, int height, byte[] inYUV, byte[] outRGB, bool useOpenGL,
                bool useMMX);

            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            public static extern void ConvertYUY2toRGBA32(int width, int height, byte[] inYUV, byte[] outRGBA,
                byte[] auxData, bool useOpenGL, bool useMMX, bool useAlpha);

            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            public static extern void YUV420PtoRGBA32(byte[] inYUV, byte[] outRGBA, int width, int height);

            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            public static extern void RGBA32toYUV420P(int width, int height, byte[] inRGB, byte[] outYUV);

            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            public static extern void RGB24toYUV420P(int width, int height, byte[] inRGB, byte[] outYUV);

            [DllImport("libTelrorixMedia.so",
               CallingConvention = CallingConvention.Cdecl)]
            public static extern IntPtr SpeexEncoderInitialize2(int channels, int sampleRate,
                int quality, int frameSize, bool useVad, bool useMono);

            [DllImport("libTelrorixMedia.so",
               CallingConvention = CallingConvention.Cdecl)]
            public static extern void SpeexEncoderDispose(IntPtr encoder);

            [DllImport("libTelrorixMedia.so",
               CallingConvention = CallingConvention.Cdecl)]
            static internal extern int SpeexEncode2(IntPtr encoder, byte[] input, byte[] encodedData);

            [DllImport("libTelrorixMedia.so",
               CallingConvention = CallingConvention.Cdecl)]
            static internal extern IntPtr SpeexDecoderInitialize2(int sampleRate, int frameSize);

            [DllImport("libTelrorixMedia.so",
               CallingConvention = CallingConvention.Cdecl)]
            static internal extern void SpeexDecoderDispose(IntPtr decoder);

            [DllImport("libTelrorixMedia.so",
               CallingConvention = CallingConvention.Cdecl)]
            static internal extern void SpeexDecode2(IntPtr decoder, byte[] encodedData, int dataSize, byte[] outData);

            // soundDevice

            [DllImport("libTelrorixMedia.so",
               CallingConvention = CallingConvention.Cdecl)]
            static internal extern bool MyAudioAECSetOpitons(int GainLevel,
                bool denoise, bool agc, bool aec, bool vad);


            [DllImport("libTelrorixMedia.so",
               CallingConvention = CallingConvention.Cdecl)]
            static internal extern AudioDeviceState MyAudioAECStart2();


            [DllImport("libTelrorixMedia.so",
               CallingConvention = CallingConvention.Cdecl)]
            static internal extern bool MyAudioAECSetSoundDevices(int playbackDevIdx, 
                int recordDevIdx, uint recordSampleRate);

            [DllImport("libTelrorixMedia.so",
               CallingConvention = CallingConvention.Cdecl)]
            static internal extern bool MyAudioAECInit( CbAudioIn onAudioIn, CbAudioOut onRequestAudioOut);

            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            static internal extern bool MyAudioAECStart();

            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            static internal extern bool MyAudioAECStop();

            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            static internal extern bool MyAudioAECExit();

            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            static internal extern bool MyAudioGetInDeviceName(
                [In, Out] char[] name);

            [DllImport("libTelrorixMedia.so",
                CallingConvention = CallingConvention.Cdecl)]
            static internal extern bool MyAudioGetOutDeviceName(
                [In, Out] char[] name);
        }
    }
}
