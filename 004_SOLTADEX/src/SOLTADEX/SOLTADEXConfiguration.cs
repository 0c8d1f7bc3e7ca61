namespace SOLTADEX
{
	/// <summary>
	/// What the server tells each client that asks for its configuration: the system token the client
	/// compares with its own, and a code made for that client.
	/// </summary>
	public class SOLTADEXConfiguration
	{
		public string SystemToken { get; set; }

		public string Code { get; set; }
	}
}
