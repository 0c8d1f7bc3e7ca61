using System;
using System.Collections.Generic;
using System.IO;
using SOLTADEX.Passive;

namespace MediaInterop
{
	/// <summary>
	/// The graphics cards of this machine, as Linux lists them under /sys/class/drm (PCI vendor ids).
	/// </summary>
	internal static class GpuCatalog
	{
		private const string DrmFolder = "/sys/class/drm";

		/// <summary>
		/// One entry for each graphics card with a known vendor, in the order of the card numbers.
		/// </summary>
		public static List<GpuType> VideoDecoderGetSupportedCodecTypes()
		{
			List<GpuType> list = new List<GpuType>();
			if (!Directory.Exists(DrmFolder))
			{
				return list;
			}
			List<string> cards = new List<string>();
			foreach (string path in Directory.GetDirectories(DrmFolder, "card*"))
			{
				if (Path.GetFileName(path).IndexOf('-') < 0)
				{
					cards.Add(path);
				}
			}
			cards.Sort(StringComparer.Ordinal);
			foreach (string card in cards)
			{
				string vendorFile = Path.Combine(card, "device", "vendor");
				if (!File.Exists(vendorFile))
				{
					continue;
				}
				switch (File.ReadAllText(vendorFile).Trim().ToLowerInvariant())
				{
					case "0x10de": list.Add(GpuType.NVIDIA); break;
					case "0x8086": list.Add(GpuType.Intel); break;
					case "0x1002": list.Add(GpuType.AMD); break;
					case "0x1af4":
					case "0x15ad":
					case "0x1234": list.Add(GpuType.Virtual); break;
				}
			}
			return list;
		}
	}
}
