namespace StateModels
{
	/// <summary>
	/// Where a channel runs; on the server side the customise controller works its messages on a pool
	/// of worker threads.
	/// </summary>
	internal enum ChannelState
	{
		Idle,
		ServerSide
	}
}
