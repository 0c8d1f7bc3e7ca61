namespace StateModels
{
	/// <summary>
	/// Where a channel runs; on the server side the customise controller works its messages on a pool
	/// of worker threads. The accept loop reports which step it is at.
	/// </summary>
	internal enum ChannelState
	{
		Idle,
		ServerSide,
		CheckingPrimary,
		AcceptingPrimary,
		CheckingSecondary,
		AcceptingSecondary,
		ConfiguringSocket,
		CreatingStream,
		Dispatching,
		Faulted
	}
}
