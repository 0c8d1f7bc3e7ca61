using System;
using StateModels;

namespace ConnectionServer
{
	/// <summary>
	/// The state of the accept loop at one moment.
	/// </summary>
	internal class StatusSnapshot
	{
		private readonly DateTime lastDetectTime;
		private readonly bool isListening;
		private readonly bool isLicensed;
		private readonly bool isConnectionLimitReached;
		private readonly bool isRunning;
		private readonly ChannelState channelState;

		public StatusSnapshot(DateTime lastDetectTime, bool isListening, bool isLicensed, bool isConnectionLimitReached, bool isRunning, ChannelState channelState)
		{
			this.lastDetectTime = lastDetectTime;
			this.isListening = isListening;
			this.isLicensed = isLicensed;
			this.isConnectionLimitReached = isConnectionLimitReached;
			this.isRunning = isRunning;
			this.channelState = channelState;
		}
	}
}
