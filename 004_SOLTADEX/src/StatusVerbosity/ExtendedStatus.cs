namespace StatusVerbosity
{
	/// <summary>
	/// The client engine's advanced settings (DefaultChannel.Advanced), read when it logs on; each is set
	/// before Initialize.
	/// </summary>
	internal class ExtendedStatus
	{
		private bool isPaused;
		private int timeout = 600;
		private bool isEnabled = true;
		private int retryCount;
		private bool isDebug = true;
		private int priority;
		private int threshold;
		private int interval;
		private int version = -1;
		private bool isVerbose = true;

		/// <summary>
		/// With P2P-server mode: the response queue keeps no unclaimed reply.
		/// </summary>
		public bool GetIsPaused() { return this.isPaused; }
		public void SetIsPaused(bool value) { this.isPaused = value; }

		/// <summary>
		/// Seconds a broken file transfer is kept for resuming.
		/// </summary>
		public int GetTimeout() { return this.timeout; }
		public void SetTimeout(int value) { this.timeout = value; }

		/// <summary>
		/// Whether broken file transfers are kept for resuming.
		/// </summary>
		public bool GetIsEnabled() { return this.isEnabled; }
		public void SetIsEnabled(bool value) { this.isEnabled = value; }

		/// <summary>
		/// Handed to the file controller.
		/// </summary>
		public int GetRetryCount() { return this.retryCount; }
		public void SetRetryCount(int value) { this.retryCount = value; }

		/// <summary>
		/// Received messages are handled on the dispatcher's own thread (false: on the receiving thread).
		/// </summary>
		public bool GetIsDebug() { return this.isDebug; }
		public void SetIsDebug(bool value) { this.isDebug = value; }

		/// <summary>
		/// The socket's receive buffer in KB; zero or less leaves the system's.
		/// </summary>
		public int GetPriority() { return this.priority; }
		public void SetPriority(int value) { this.priority = value; }

		/// <summary>
		/// How long a connect waits, in ms; zero or less as long as the system does.
		/// </summary>
		public int GetThreshold() { return this.threshold; }
		public void SetThreshold(int value) { this.threshold = value; }

		/// <summary>
		/// How long one write may take, in ms; zero or less has no limit.
		/// </summary>
		public int GetInterval() { return this.interval; }
		public void SetInterval(int value) { this.interval = value; }

		/// <summary>
		/// The largest message the connection reads; -1 for no limit of its own.
		/// </summary>
		public int GetVersion() { return this.version; }
		public void SetVersion(int value) { this.version = value; }

		/// <summary>
		/// Whether P2P channels are built when the server enables P2P.
		/// </summary>
		public bool GetIsVerbose() { return this.isVerbose; }
		public void SetIsVerbose(bool value) { this.isVerbose = value; }
	}
}
