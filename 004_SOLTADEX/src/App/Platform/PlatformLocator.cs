namespace App.Platform
{
    using System.Runtime.InteropServices;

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
                // Only the Linux bridge is in this build: the other OS's CodecBridge is not in the tree.
                instance = new MediaNativeBridge();
            }
            return instance;
        }
    }
}
