using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using App.Platform;
using CameraCapture;
using SOLTADEX.Linux;
using SOLTADEX.Passive;
using SoundCards;

namespace Devices
{
	/// <summary>
	/// Linux device discovery: the cameras the native media library can open, and the sound cards ALSA lists
	/// (or, on a machine without any, the native library's own audio device).
	/// </summary>
	internal static class DeviceScanner
	{
		/// <summary>
		/// Camera indexes tried; the native library numbers cameras as /dev/videoN.
		/// </summary>
		private const int MaxCameraCount = 10;

		/// <summary>
		/// Each camera index for which the native library reports at least one capacity, named as
		/// video4linux names it (or by its device node).
		/// </summary>
		public static List<CameraInformation> ScanVideoDevices()
		{
			List<CameraInformation> list = new List<CameraInformation>();
			for (int index = 0; index < MaxCameraCount; index++)
			{
				CameraCapacity[] capacities = new CameraCapacity[1];
				int length = capacities.Length;
				if (!CameraCapacityReader.GetCameraCapacity(index, capacities, ref length) || length == 0)
				{
					continue;
				}
				string nameFile = string.Format("/sys/class/video4linux/video{0}/name", index);
				string name = File.Exists(nameFile) ? File.ReadAllText(nameFile).Trim() : string.Format("/dev/video{0}", index);
				list.Add(new CameraInformation(index, name, "", new List<CameraCapability>()));
			}
			return list;
		}

		/// <summary>
		/// The sound cards with a device of the given direction, as /proc/asound/pcm lists them.
		/// </summary>
		public static List<SoundCard> ScanSoundCards(DeviceKind.Direction direction)
		{
			List<SoundCard> list = new List<SoundCard>();
			string word = direction == DeviceKind.Direction.Input ? "capture" : "playback";
			if (File.Exists("/proc/asound/pcm"))
			{
				foreach (string line in File.ReadAllLines("/proc/asound/pcm"))
				{
					int card;
					if (line.Length < 2 || !int.TryParse(line.Substring(0, 2), out card) || line.IndexOf(word, StringComparison.Ordinal) < 0)
					{
						continue;
					}
					if (list.Exists(delegate (SoundCard c) { return c.CardIndex == card; }))
					{
						continue;
					}
					string idFile = string.Format("/proc/asound/card{0}/id", card);
					list.Add(new SoundCard(card, File.Exists(idFile) ? File.ReadAllText(idFile).Trim() : line.Split(':')[1].Trim()));
				}
			}
			if (list.Count == 0)
			{
				char[] name = new char[256];
				bool named = direction == DeviceKind.Direction.Input ? PlatformLocator.Platform().ValidateKey(name) : PlatformLocator.Platform().ValidateLicense(name);
				if (named)
				{
					list.Add(new SoundCard(0, new string(name).TrimEnd('\0')));
				}
			}
			return list;
		}
	}

	/// <summary>
	/// Kinds of audio device.
	/// </summary>
	internal static class DeviceKind
	{
		public enum Direction
		{
			Output = 0,
			Input = 1
		}
	}
}

namespace SoundCards
{
	/// <summary>
	/// A sound card: its index and its short id.
	/// </summary>
	internal class SoundCard
	{
		public SoundCard(int cardIndex, string id)
		{
			this.CardIndex = cardIndex;
			this.Id = id;
		}

		public int CardIndex { get; private set; }

		public string Id { get; private set; }
	}
}
