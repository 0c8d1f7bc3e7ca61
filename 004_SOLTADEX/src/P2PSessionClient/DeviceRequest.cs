using System;
using SOLTADEX.Communication.Basic;

namespace P2PSessionClient
{
	/// <summary>
	/// One open P2P channel to a user, as the channel managers hand it to their P2PChannelOpened and
	/// P2PChannelClosed subscribers: the user, the kind of channel, the peer's address, when it opened,
	/// whether the file transfers to that user end with it, and whether this side opened it.
	/// </summary>
	internal class DeviceRequest
	{
		private ChannelState channel;
		private AgileIPE endpoint;
		private DateTime openedAt;
		private bool cancelTransfersOnClose;
		private bool isInitiator;
		private volatile bool isActive;
		private long sentCount;

		public DeviceRequest(string destUserID, ChannelState channel, AgileIPE endpoint, DateTime openedAt, bool cancelTransfersOnClose, bool isInitiator)
		{
			this.DestUserID = destUserID;
			this.channel = channel;
			this.endpoint = endpoint;
			this.openedAt = openedAt;
			this.cancelTransfersOnClose = cancelTransfersOnClose;
			this.isInitiator = isInitiator;
		}

		public string DestUserID { get; private set; }

		public ChannelState GetChannel()
		{
			return this.channel;
		}

		public AgileIPE GetEndpoint()
		{
			return this.endpoint;
		}

		/// <summary>
		/// When the channel closes, the file transfers to DestUserID over it are cancelled.
		/// </summary>
		public bool ShouldCancelTransfers()
		{
			return this.cancelTransfersOnClose;
		}

		public bool GetIsActive()
		{
			return this.isActive;
		}

		public void SetIsActive(bool value)
		{
			this.isActive = value;
		}

		/// <summary>
		/// Counts one message sent over the channel.
		/// </summary>
		public void MessageSent()
		{
			System.Threading.Interlocked.Increment(ref this.sentCount);
		}
	}

	/// <summary>
	/// The kind of a P2P channel: a TCP link (the default) or a UDP one.
	/// </summary>
	internal enum ChannelState
	{
		Tcp = 0,
		Udp
	}
}
