using App.WorkDispatch;
using SessionTracking;
using StateModels;

namespace Sessions
{
	/// <summary>
	/// The server engine's advanced options, as the engine shows them.
	/// </summary>
	internal interface IChannel
	{
	}

	/// <summary>
	/// The server engine's advanced options, read once by Initialize: the engine runs server side with
	/// two dispatch workers, without relay registry, compression or encryption; zero keeps the
	/// transport's own sizes and limits. Initialize keeps the parts it is given.
	/// </summary>
	internal class ChannelEntry : IChannel
	{
		private int timeout;
		private IConnectionServer connectionServer;
		private SessionRegistry registry;
		private WorkDispatcher worker;

		public int GetTimeout() { return this.timeout; }

		public void SetTimeout(int value) { this.timeout = value; }

		public bool GetIsRunning() { return false; }

		public bool GetIsCompressed() { return false; }

		public ChannelState GetState() { return ChannelState.ServerSide; }

		public int GetIndex() { return 2; }

		public int GetMaxConnections() { return 0; }

		public bool GetIsEnabled() { return false; }

		public int GetPort() { return 0; }

		public int GetSendBufferSize() { return 0; }

		public int GetResponseTimeout() { return 0; }

		public int GetOffset() { return 0; }

		public bool GetIsConnected() { return false; }

		public bool GetIsReady() { return false; }

		public int GetPriority() { return 0; }

		public void Initialize(IConnectionServer connectionServer, SessionRegistry registry, WorkDispatcher worker)
		{
			this.connectionServer = connectionServer;
			this.registry = registry;
			this.worker = worker;
		}
	}
}
