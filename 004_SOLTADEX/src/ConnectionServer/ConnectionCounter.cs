namespace ConnectionServer
{
	/// <summary>
	/// Tells the accept loop how many connections are open, to hold it at its maximum.
	/// </summary>
	internal interface ConnectionCounter
	{
		int GetConnectionCount();
	}
}
