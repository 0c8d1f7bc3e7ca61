namespace App.Platform
{
    using System.Runtime.InteropServices;

    using MediaCodecInterop;
    using MediaInterop;
    using NativeCodec;

    internal class PlatformLocator
    {
        private static INativeVideoCodec instance;

        /// <summary>
        /// Creates the codec bridge on first use and returns the same instance afterwards. Linux
        /// gets MediaNativeBridge and every other OS gets CodecBridge.
        /// </summary>
        public static INativeVideoCodec Platform()
        {
            if (instance == null)
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    instance = new MediaNativeBridge();
                }
                else
                {
                    instance = new CodecBridge();
                }
            }
            return instance;
        }
    }
}
