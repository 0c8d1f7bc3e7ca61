/*
 * Reports the machine's microphones and speakers, choosing where to look by operating system on
 * every call. On Linux, counts and lists come from GpuCatalog.GetEndpoints, with DataFlow.Capture
 * for microphones and DataFlow.Render for speakers. On any other OS, every method forwards to the
 * PlatformStubs method of the same name. The class keeps no state, so each count and list call
 * runs its own endpoint query. A count and a later list can therefore disagree if devices change
 * between the two calls.
 */
using SOLTADEX.Passive;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SOLTADEX.Tools
{
    public static class SoundDevice
    {
        /// <summary>
        /// NoInlining keeps this method as a separate call rather than letting the JIT merge it
        /// into its callers; every public method here carries the same attribute.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public static int GetMicrophoneCount()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // Only the length of the endpoint list is used, and the endpoints themselves are
                // dropped.
                List<AudioEndpoint> mics = GpuCatalog.GetEndpoints(DataFlow.Capture);
                int count = mics.Count;
                return count;
            }
            else
            {               
               return PlatformStubs.GetMicrophoneCount();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public static int GetFirstAvailableMicrophoneIndex()
        {
            // Calls GetMicrophones, so the OS check and the endpoint query run again on each call.
            var ms = GetMicrophones();
            if (ms.Count == 0)
            {
                return 0;
            }
            else
            {                
                int higestIndex = ms.Count - 1;
                return ms[higestIndex].Index;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public static List<MicrophoneInformation> GetMicrophones()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                List<MicrophoneInformation> results = new List<MicrophoneInformation>();
                List<AudioEndpoint> mics = GpuCatalog.GetEndpoints(DataFlow.Capture);
                for (int i = 0; i < mics.Count; i++)
                {
                    // Each endpoint becomes one MicrophoneInformation in the same order, with its
                    // Item1 and Item2 passed as the first two constructor arguments.
                    results.Add(new MicrophoneInformation(mics[i].Item1, mics[i].Item2, ""));
                }
                return results;
            }
            else
            {
                return PlatformStubs.GetMicrophones();
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public static int GetSpeakerCount()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                List<AudioEndpoint> mics = GpuCatalog.GetEndpoints(DataFlow.Render);
                int count = mics.Count;
                return count;
            }
            else
            {
                return PlatformStubs.GetSpeakerCount();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public static int GetFirstAvailableSpeakerIndex()
        {
            // Calls GetSpeakers, so the speaker list is rebuilt on every call.
            var ss = GetSpeakers();
            if (ss.Count == 0)
            {
                return 0;
            }
            else
            {                
                int highestIndex = ss.Count - 1;
                return ss[highestIndex].Index;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public static List<SpeakerInformation> GetSpeakers()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                List<SpeakerInformation> results = new List<SpeakerInformation>();
                // These are render endpoints despite the variable name mics, and each one becomes
                // one SpeakerInformation in order.
                List<AudioEndpoint> mics = GpuCatalog.GetEndpoints(DataFlow.Render);
                for (int i = 0; i < mics.Count; i++)
                {
                    results.Add(new SpeakerInformation(mics[i].Item1, mics[i].Item2, ""));
                }
                return results;
            }
            else
            {
                return PlatformStubs.GetSpeakers();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public static bool IsSoundCardInstalled()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // On Linux a sound card is reported as present without querying any endpoint.
                return true;
            }
            else
            {
                return PlatformStubs.IsSoundCardInstalled();
            }
        }
    }
}
