using System.Collections.Generic;
using System.Net;
using ESBasic.Loggers;
using EventFilters;
using Sessions;
using SOLTADEX.Communication.Basic;
using UserSessions;

namespace Messaging.Handlers
{
	/// <summary>
	/// The engine's outbound channel as its handlers use it: a message to a user goes to that user's
	/// connection.
	/// </summary>
	internal interface IChannelHandler
	{
		/// <summary>
		/// Sends to the message's own destination user.
		/// </summary>
		void SendMessage(bool post, Message message, ActionTypeOnChannelIsBusy action);

		bool SendMessage(bool post, Message message, string destUserID, ActionTypeOnChannelIsBusy action);

		/// <summary>
		/// The same message to each of the users.
		/// </summary>
		void SendMessage(bool post, Message message, IEnumerable<string> destUserIDs, ActionTypeOnChannelIsBusy action);

		bool SendWithHandler(Message message, string destUserID, string tag, int maxPending, bool discardable);
	}

	/// <summary>
	/// Finds the user's connection through the user manager and writes the message on it. The transport
	/// writes before it returns, so posting and sending do the same; false when the user is not online
	/// or the write failed.
	/// </summary>
	internal class MessageHandlerBase : IChannelHandler
	{
		private UserSessionManager userManager;
		private EventFilter eventFilter;
		private IConnectionServer connectionServer;
		private IAgileLogger logger = new EmptyAgileLogger();

		public void SetUserManager(UserSessionManager userManager)
		{
			this.userManager = userManager;
		}

		public void SetEventFilter(EventFilter eventFilter)
		{
			this.eventFilter = eventFilter;
		}

		public void SetConnectionServer(IConnectionServer connectionServer)
		{
			this.connectionServer = connectionServer;
		}

		public void SetLogger(IAgileLogger logger)
		{
			if (logger != null)
			{
				this.logger = logger;
			}
		}

		public void SendMessage(bool post, Message message, ActionTypeOnChannelIsBusy action)
		{
			this.SendMessage(post, message, message.Header.DestUserID, action);
		}

		public bool SendMessage(bool post, Message message, string destUserID, ActionTypeOnChannelIsBusy action)
		{
			IPEndPoint address = this.userManager.GetUserAddress(destUserID);
			if (address == null)
			{
				this.logger.LogWithTime(string.Format("Message of type {0} not sent: {1} is not online.", message.Header.MessageType, destUserID));
				return false;
			}
			return this.connectionServer.SendMessage(address, message, action);
		}

		public void SendMessage(bool post, Message message, IEnumerable<string> destUserIDs, ActionTypeOnChannelIsBusy action)
		{
			foreach (string destUserID in destUserIDs)
			{
				this.SendMessage(post, message, destUserID, action);
			}
		}

		/// <summary>
		/// A discardable message is dropped (false) while maxPending or more sends tagged the same way
		/// still wait on the user's connection.
		/// </summary>
		public bool SendWithHandler(Message message, string destUserID, string tag, int maxPending, bool discardable)
		{
			IPEndPoint address = this.userManager.GetUserAddress(destUserID);
			if (address == null)
			{
				return false;
			}
			if (discardable && this.connectionServer.GetPendingCount(address, tag) >= maxPending)
			{
				return false;
			}
			return this.connectionServer.SendMessage(address, message, ActionTypeOnChannelIsBusy.Continue, tag);
		}
	}
}
