namespace MediaCommand
{
	/// <summary>
	/// What a guest's channel does with an owner's received audio: Play decodes, queues it for the
	/// speaker and raises the decoded-data event; Silent decodes and raises the event only; Stop drops it.
	/// </summary>
	internal enum ChannelState
	{
		Play = 0,
		Silent,
		Stop
	}
}
