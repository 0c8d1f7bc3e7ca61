using SOLTADEX.Communication.Basic;

namespace ResponseQueues
{
	/// <summary>
	/// The client's response queue: a reply carries the request's message ID, so it is matched by the ID
	/// alone (the channel passes its wait time where the server's queue takes the reply's type).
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

		protected override long Key(int messageType, int messageID)
		{
			return messageID;
		}
	}
}
