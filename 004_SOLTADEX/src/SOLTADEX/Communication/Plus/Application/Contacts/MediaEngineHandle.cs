using System.Collections.Generic;
using ConnectionStatus;
using Localization;
using Messaging.Handlers;
using Naming;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using UserRegistry;
using UserSessions;

namespace SOLTADEX.Communication.Plus.Application.Contacts
{
	/// <summary>
	/// The server engine's contacts controller: tells a user's online contacts when he comes online or
	/// goes offline, answers the contacts and group-members queries from the contacts registry, and
	/// relays broadcasts and blob fragments to the group's online members (the group ID rides in the
	/// message's destination after the separator, as the contacts client sends it).
	/// </summary>
	internal class MediaEngineHandle : IMediaEngine, IMessageHandler
	{
		private ContactsMessageTypeRoom messageTypes;
		private MessageCodec serializer;
		private MessageHandlerBase channel;
		private UserSessionManager userManager;
		private IUserRegistry userRegistry;
		private UserOnlineChecker onlineChecker;

		public void SetMessageTypes(ContactsMessageTypeRoom messageTypes) { this.messageTypes = messageTypes; }

		public void SetSerializer(MessageCodec serializer) { this.serializer = serializer; }

		public void SetMessageChannel(MessageHandlerBase channel) { this.channel = channel; }

		public void SetUserManager(UserSessionManager userManager) { this.userManager = userManager; }

		public void SetUserRegistry(IUserRegistry userRegistry) { this.userRegistry = userRegistry; }

		public void SetOnlineChecker(UserOnlineChecker onlineChecker) { this.onlineChecker = onlineChecker; }

		/// <summary>
		/// Whether contacts hear a user come online / go offline (the framework's switches; off until turned on,
		/// as the demo server turns them on to enable the notices).
		/// </summary>
		public bool ContactsConnectedNotifyEnabled { get; set; }

		public bool ContactsDisconnectedNotifyEnabled { get; set; }

		public void Initialize()
		{
			this.userManager.SomeOneConnected += user => { if (this.ContactsConnectedNotifyEnabled) this.Notify(user.UserID, this.messageTypes.ContactsConnectedNotify); };
			this.userManager.SomeOneDisconnected += (user, reason) => { if (this.ContactsDisconnectedNotifyEnabled) this.Notify(user.UserID, this.messageTypes.ContactsOfflineNotify); };
		}

		private List<string> Contacts(string userID)
		{
			return this.userRegistry == null ? new List<string>() : (this.userRegistry.FindUsers(userID) ?? new List<string>());
		}

		private List<string> Members(string groupID)
		{
			return this.userRegistry == null ? new List<string>() : (this.userRegistry.GetOnlineUsers(groupID) ?? new List<string>());
		}

		/// <summary>
		/// Tells one user that another (a user or a capture device) has gone offline.
		/// </summary>
		public void NotifyContactOffline(string destUserID, string offlineUserID)
		{
			Message notify = this.serializer.CreateMessage<UserContract>(ResourceCipher.ReadEmbeddedString(23612), this.messageTypes.ContactsOfflineNotify, new UserContract { UserID = offlineUserID }, destUserID);
			this.channel.SendMessage(true, notify, destUserID, ActionTypeOnChannelIsBusy.Continue);
		}

		private void Notify(string userID, int messageType)
		{
			Message notify = this.serializer.CreateMessage<UserContract>(ResourceCipher.ReadEmbeddedString(23612), messageType, new UserContract { UserID = userID });
			foreach (string contact in this.onlineChecker.FilterOnlineUsers(this.Contacts(userID)))
			{
				if (contact != userID)
				{
					notify.Header.DestUserID = contact;
					this.channel.SendMessage(true, notify, contact, ActionTypeOnChannelIsBusy.Continue);
				}
			}
		}

		public bool CanProcess(int messageType)
		{
			return this.messageTypes.Contains(messageType);
		}

		public Message ProcessMessage(Message message)
		{
			int type = message.Header.MessageType;
			string userID = message.Header.UserID;
			if (type == this.messageTypes.GetContracts)
			{
				ReqContactsContract request = this.serializer.ParseBody<ReqContactsContract>(message);
				List<string> contacts = this.Contacts(userID);
				if (request != null && request.JustOnline)
				{
					contacts = this.onlineChecker.FilterOnlineUsers(contacts);
				}
				return this.serializer.CreateMessage<ResContactsContract>(this.serializer.CreateResponseHeader(message.Header), new ResContactsContract(contacts));
			}
			if (type == this.messageTypes.GetGroupMembers)
			{
				GroupContract group = this.serializer.ParseBody<GroupContract>(message);
				List<string> online = new List<string>();
				List<string> offline = new List<string>();
				foreach (string member in this.Members(group.GroupID))
				{
					(this.onlineChecker.IsUserOnLine(member) ? online : offline).Add(member);
				}
				return this.serializer.CreateMessage<GroupmatesContract>(this.serializer.CreateResponseHeader(message.Header), new GroupmatesContract(online, offline));
			}
			if (type == this.messageTypes.BroadcastByServer || type == this.messageTypes.BroadcastBlob)
			{
				string dest = message.Header.DestUserID;
				string groupID = PathUtil.IsEmptyOrStartsWithSeparator(dest) && !string.IsNullOrEmpty(dest) ? dest.Substring(1) : dest;
				foreach (string member in this.onlineChecker.FilterOnlineUsers(this.Members(groupID)))
				{
					if (member != userID)
					{
						this.channel.SendMessage(true, message, member, ActionTypeOnChannelIsBusy.Continue);
					}
				}
			}
			return null;
		}
	}
}
