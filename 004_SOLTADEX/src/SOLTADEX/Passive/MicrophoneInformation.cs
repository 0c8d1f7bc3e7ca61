using System;

namespace SOLTADEX.Passive
{
	[Serializable]
	public class MicrophoneInformation : AudioDeviceInformation
	{
		public MicrophoneInformation(int index, string name, string description)
		{
			this.Index = index;
			this.Name = name;
			this.Description = description;
		}
	}
}
