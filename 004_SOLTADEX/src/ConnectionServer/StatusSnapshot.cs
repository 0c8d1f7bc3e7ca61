using System;
using StateModels;

namespace ConnectionServer
{
	/// <summary>
	/// The state of the accept loop at one moment.
	/// </summary>
	internal class StatusSnapshot
	{
		public StatusSnapshot(DateTime lastDetectTime, bool isListening, bool isLicensed, bool isConnectionLimitReached, bool isRunning, ChannelState channelState)
		{
			this.LastDetectTime = lastDetectTime;
			this.IsListening = isListening;
			this.IsLicensed = isLicensed;
			this.IsConnectionLimitReached = isConnectionLimitReached;
			this.IsRunning = isRunning;
			this.ChannelState = channelState;
		}

		public DateTime LastDetectTime { get; }

		public bool IsListening { get; }

		public bool IsLicensed { get; }

		public bool IsConnectionLimitReached { get; }

		public bool IsRunning { get; }

		public ChannelState ChannelState { get; }
	}
}
