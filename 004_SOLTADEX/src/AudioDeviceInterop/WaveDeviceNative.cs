using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SOLTADEX.Passive;

namespace AudioDeviceInterop
{
	/// <summary>
	/// Sound devices of the other OS, as its wave audio API (winmm) lists them.
	/// </summary>
	internal static class WaveDeviceNative
	{
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct WaveCaps
		{
			public ushort Mid;
			public ushort Pid;
			public uint DriverVersion;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string Name;
			public uint Formats;
			public ushort Channels;
			public ushort Reserved;
			public uint Support;
		}

		[DllImport("winmm.dll")]
		private static extern int waveInGetNumDevs();

		[DllImport("winmm.dll")]
		private static extern int waveOutGetNumDevs();

		[DllImport("winmm.dll", CharSet = CharSet.Unicode)]
		private static extern int waveInGetDevCapsW(IntPtr deviceId, ref WaveCaps caps, int size);

		[DllImport("winmm.dll", CharSet = CharSet.Unicode)]
		private static extern int waveOutGetDevCapsW(IntPtr deviceId, ref WaveCaps caps, int size);

		public static int GetMicrophoneCount()
		{
			return waveInGetNumDevs();
		}

		public static int GetSpeakerCount()
		{
			return waveOutGetNumDevs();
		}

		public static bool HasSpeakers()
		{
			return waveOutGetNumDevs() > 0;
		}

		public static List<MicrophoneInformation> ReadMicrophoneList()
		{
			List<MicrophoneInformation> list = new List<MicrophoneInformation>();
			for (int i = 0; i < waveInGetNumDevs(); i++)
			{
				WaveCaps caps = new WaveCaps();
				if (waveInGetDevCapsW((IntPtr)i, ref caps, Marshal.SizeOf(caps)) == 0)
				{
					list.Add(new MicrophoneInformation(i, caps.Name, ""));
				}
			}
			return list;
		}

		public static List<SpeakerInformation> GetSpeakers()
		{
			List<SpeakerInformation> list = new List<SpeakerInformation>();
			for (int i = 0; i < waveOutGetNumDevs(); i++)
			{
				WaveCaps caps = new WaveCaps();
				if (waveOutGetDevCapsW((IntPtr)i, ref caps, Marshal.SizeOf(caps)) == 0)
				{
					list.Add(new SpeakerInformation(i, caps.Name, ""));
				}
			}
			return list;
		}
	}
}
