namespace ConnectionStatus
{
	/// <summary>
	/// Where a connection stands in logging on: nothing yet, logging on, or online.
	/// </summary>
	public enum MessageKind
	{
		None,
		Authenticationing,
		Online
	}
}
