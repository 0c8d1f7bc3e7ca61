/*
 * Reports the audio input and output devices on the machine, choosing a source on each call: on
 * Linux it scans sound cards by direction through DeviceScanner, and elsewhere it asks
 * WaveDeviceNative. The count methods scan on their own rather than going through the list
 * methods, so a count and a list fetched one after another each reflect a separate scan. The list
 * methods turn each scanned card into an information object built from its CardIndex and Id, and
 * the index helpers read from those lists. No state is kept between calls.
 */
using AudioDeviceInterop;
using SOLTADEX.Passive;
using Devices;
using SoundCards;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SOLTADEX.Tools;
namespace SOLTADEX.Tools
{
    public static class SoundDevice
    {
        // 获取系统中安装的麦克风的数量
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetMicrophoneCount()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return DeviceScanner.ScanSoundCards(DeviceKind.Direction.Input).Count; // 参数1:Input
            }
            return WaveDeviceNative.GetMicrophoneCount();  
        }

        /// <summary>
        /// 获取可用的麦克风索引,当没有可用的麦克风时,返回0
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetFirstAvailableMicrophoneIndex()
        {
            var microphones = GetMicrophones();
            // Despite the name, this returns the Index of the last list entry. For example,
            // entries with Index 1 and 3 give 3, and an empty list gives 0.
            return microphones.Count == 0 ? 0 : microphones[microphones.Count - 1].Index;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<SOLTADEX.Passive.MicrophoneInformation> GetMicrophones()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                List<SOLTADEX.Passive.MicrophoneInformation> l_microphones = new List<SOLTADEX.Passive.MicrophoneInformation>();

                List<SoundCard> microphones = DeviceScanner.ScanSoundCards(DeviceKind.Direction.Input);
                for (int i = 0; i < microphones.Count; i++)
                {
                    // CardIndex becomes the Index that GetFirstAvailableMicrophoneIndex returns,
                    // and on Linux the third argument is always an empty string.
                    l_microphones.Add(new SOLTADEX.Passive.MicrophoneInformation(microphones[i].CardIndex, microphones[i].Id, ""));
                }
                return l_microphones;
            }

            return WaveDeviceNative.ReadMicrophoneList();
        }

        // 获取系统中安装的喇叭数量
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetSpeakerCount()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return DeviceScanner.ScanSoundCards(DeviceKind.Direction.Output).Count; // 参数0:Output
            }
            return WaveDeviceNative.GetSpeakerCount();
        }

        /// <summary>
        /// 获取可用的喇叭索引,当没有可用的喇叭时,返回0
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetFirstAvailableSpeakerIndex()
        {
            var speakers = GetSpeakers();
            // As with microphones, the last speaker's Index is taken, and 0 is returned when there
            // are no speakers.
            return speakers.Count == 0 ? 0 : speakers[speakers.Count - 1].Index;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<SOLTADEX.Passive.SpeakerInformation> GetSpeakers()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                List<SOLTADEX.Passive.SpeakerInformation> l_speakers = new List<SOLTADEX.Passive.SpeakerInformation>();
                List<SoundCard> speakers = DeviceScanner.ScanSoundCards(DeviceKind.Direction.Output); // 0:Output
                for (int i = 0; i < speakers.Count; i++)
                {
                    l_speakers.Add(new SOLTADEX.Passive.SpeakerInformation(speakers[i].CardIndex, speakers[i].Id, ""));
                }
                return l_speakers;
            }
            return WaveDeviceNative.GetSpeakers();
        }

        // 检查设备声卡是否安装
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsSoundCardInstalled()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                // On Linux the answer is true without any scan, even if no card would be found.
                // Other systems rely on WaveDeviceNative.HasSpeakers.
                return true;
            }
            return WaveDeviceNative.HasSpeakers();
        }
    }
}
