namespace ResponseQueues
{
	/// <summary>
	/// The client's response queue (the engine hands it its connection): a reply is matched by the type
	/// the request waits for and the request's message ID, as on the server.
	/// </summary>
	internal class ResponseKey : ResponseQueue
	{
		private ClientSocket connection;

		public ResponseKey(int responseTTL, int timeoutSec) : base(responseTTL, timeoutSec)
		{
		}

		public void SetConnection(ClientSocket connection)
		{
			this.connection = connection;
		}
	}
}
