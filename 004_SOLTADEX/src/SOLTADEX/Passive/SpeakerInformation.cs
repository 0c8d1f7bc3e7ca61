using System;

namespace SOLTADEX.Passive
{
	[Serializable]
	public class SpeakerInformation : AudioDeviceInformation
	{
		public SpeakerInformation(int index, string name, string description)
		{
			this.Index = index;
			this.Name = name;
			this.Description = description;
		}
	}
}
