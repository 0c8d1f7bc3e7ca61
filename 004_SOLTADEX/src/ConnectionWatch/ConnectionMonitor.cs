using ESBasic.Loggers;
using PresenceClient;

namespace ConnectionWatch
{
	/// <summary>
	/// The client's security log: writes when its connection breaks, is being rebuilt or was rebuilt, and
	/// when the server pushes or kicks it out.
	/// </summary>
	internal class ConnectionMonitor
	{
		private ClientSocket connection;
		private ChatServiceClient logonClient;
		private IAgileLogger logger;

		public ConnectionMonitor(ClientSocket connection, ChatServiceClient logonClient, IAgileLogger logger)
		{
			this.connection = connection;
			this.logonClient = logonClient;
			this.logger = logger;
		}

		public void SubscribeEvents()
		{
			this.connection.ConnectionInterrupted += () => this.Log("connection interrupted");
			this.connection.ConnectionRebuildStart += () => this.Log("connection rebuild started");
			this.connection.ConnectionRebuildSucceed += () => this.Log("connection rebuilt");
			this.logonClient.AddDisconnected(() => this.Log("pushed out by another logon"));
			this.logonClient.AddReconnected(() => this.Log("kicked out"));
		}

		private void Log(string what)
		{
			this.logger.LogWithTime(string.Format("{0}: {1}", this.connection.GetRemoteEndPoint(), what));
		}
	}
}
