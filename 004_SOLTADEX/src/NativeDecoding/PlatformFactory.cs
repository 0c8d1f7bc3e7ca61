/*
 * Chooses the platform info on first use and caches it in a static field: the Linux implementation
 * when the runtime reports Linux, and the default implementation on every other OS.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using VAV3Y6HbNVDFZ0proPZ;
using G1m488H7GPmt54qjQh5;
using cNjBNhHX4EnCj1w1hVM;


namespace NativeDecoding
{
    class PlatformFactory
    {
        private static IPlatformInfo platform;


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IPlatformInfo CurrentPlatform()
        {
            // Later calls return the cached instance without checking the OS again.
            if (platform == null)
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    platform = new LinuxPlatformInfo();
                }
                else
                {
                    platform = new DefaultPlatformInfo();
                }
            }

            return platform;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public PlatformFactory()
        {
        }
    }
}
