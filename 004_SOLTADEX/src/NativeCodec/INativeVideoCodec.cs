namespace NativeCodec
{

    using SOLTADEX.Passive;

    using SOLTADEX.Passive.Core;

    using System;

    /// <summary>
    /// Wraps native codec calls; every IntPtr handle returned here must go back to its matching
    /// Destroy, Dispose, Free or Release call.
    /// </summary>
    internal interface INativeVideoCodec
    {

        /// <summary>
        /// Width, height, frame rate, bit rate, key frame interval, quality and thread count pass
        /// through as ints with no range check at this level.
        /// </summary>
        IntPtr CreateEncoder(int width, int height, int frameRate, int bitRate, int keyFrameInterval, int quality, int threadCount, bool option1, bool option2);

        void DestroyEncoder(IntPtr handle);

        /// <summary>
        /// outputLength is passed by ref, so the callee can overwrite it; read it after the call to
        /// learn how many output bytes are valid.
        /// </summary>
        bool EncodeFrame(IntPtr handle, byte[] input, int inputLength, bool option1, byte[] output, ref int outputLength);

        bool DecodeFrame(IntPtr handle, byte[] input, int inputLength, bool option1, byte[] output, ref int outputLength);

        /// <summary>
        /// Release decoders made here with DestroyDecoder.
        /// </summary>
        IntPtr CreateDecoder(int width, int height, int frameRate, int bitRate, bool option1, bool option2);

        IntPtr CreateGpuEncoder(SOLTADEX.Passive.GpuType gpuType, int width, int height, int frameRate, int bitRate, bool option1, bool option2);

        void DestroyDecoder(IntPtr handle);

        /// <summary>
        /// Release transcoders made here with DisposeTranscoder.
        /// </summary>
        IntPtr CreateTranscoder(int width, int height, int frameRate, int bitRate, bool option1, bool option2);

        bool DecodeBuffer(IntPtr handle, byte[] input, int inputLength, byte[] output, ref int outputLength);

        void DisposeTranscoder(IntPtr handle);

        int GetBitrate(IntPtr handle, byte[] input, byte[] output);

        /// <summary>
        /// Release buffers made here with FreeBuffer.
        /// </summary>
        IntPtr AllocateBuffer(int width, int height);

        void FreeBuffer(IntPtr handle);

        void FillBuffer(IntPtr handle, byte[] input, int inputLength, byte[] output);

        IntPtr CreateEncoderSession(int width, int height, bool option1, bool option2);

        bool EncodeWithParams(IntPtr handle, byte[] input, int inputLength, bool option1, byte[] extra, byte[] output);

        IntPtr CreateGpuEncoderWithOptions(bool enabled, SOLTADEX.Passive.GpuType gpuType, int width, int height, int frameRate, int bitRate, int keyFrameInterval, int quality, int threadCount, bool option1, bool option2);

        void ReleaseHandle(IntPtr handle);

        IntPtr CreateGpuEncoderForContext(IntPtr handle, SOLTADEX.Passive.GpuType gpuType, int width, int height, int frameRate, int bitRate, bool option1, bool option2);

        /// <summary>
        /// The GpuType array is passed in and an int count comes back.
        /// </summary>
        int GetGpuCount(SOLTADEX.Passive.GpuType[] gpuTypes);

        void ConvertPlanes(int width, int height, byte[] source, byte[] destination, bool option1, bool option2);

        void ScaleImage(int width, int height, byte[] source, byte[] destination, byte[] buffer, bool option1, bool option2, bool option3);

        void CopyAudioSamples(byte[] source, byte[] destination, int offset, int count);

        void CloseDevice(IntPtr handle);

        void MixAudio(int width, int height, byte[] source, byte[] destination);

        void SetResolution(IntPtr handle, int width, int height, int frameRate, int bitRate);

        void LinkContexts(IntPtr handle, IntPtr otherHandle);

        int GetVersion();

        void ResampleAudio(int width, int height, byte[] source, byte[] destination);

        void ResetState();

        AudioDeviceState GetAudioState();

        /// <summary>
        /// bufferSize is unsigned, so a negative size cannot be passed.
        /// </summary>
        bool SetAudioFormat(int sampleRate, int channels, uint bufferSize);

        /// <summary>
        /// Keep the delegates referenced for as long as native code may call them, or the garbage
        /// collector can reclaim them.
        /// </summary>
        bool BindAudioCallbacks(CbAudioIn audioIn, CbAudioOut audioOut);

        bool IsAudioReady();

        bool IsVideoReady();

        bool IsHardwareAccelerated();

        /// <summary>
        /// Keys are passed as char arrays rather than strings.
        /// </summary>
        bool ValidateKey(char[] key);

        bool ValidateLicense(char[] key);

        bool ApplyFlags(bool option1, bool option2, bool option3, bool option4);
    }
}
