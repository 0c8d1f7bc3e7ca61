using System;
using System.Collections.Generic;
using System.Net;
using Authentication;
using ESBasic;
using InformationHandling;
using Localization;
using Messaging.Handlers;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application.Basic;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
using UserSessions;

namespace Session.Gateway
{
	/// <summary>
	/// The engine's basic controller: logon through the authenticator, heartbeat, queries before logon,
	/// online queries and kicking a user out. A logon that passes reports the user's endpoint, so the
	/// transport binds the user to its connection and the user manager announces him.
	/// </summary>
	internal class UserSessionHandler : IMessageHandler, ISessionService
	{
		public event CbGeneric<string, IPEndPoint> UserEndPointReported;

		public BasicMessageTypeRoom MessageTypes { get; set; }

		public MessageCodec Serializer { get; set; }

		public UserSessionManager UserManager { get; set; }

		public bool IsAuthorized { get; set; }

		public MessageHandlerBase MessageChannel { get; set; }

		public IAuthenticator Authenticator { get; set; }

		public UserOnlineChecker OnlineChecker { get; set; }

		public bool IsReadOnly { get; set; }

		public bool IsGuest { get; set; }

		public DateTime BuildDate { get; set; }

		public IUserOnlineService UserOnlineService { get; set; }

		/// <summary>
		/// Everything the handler needs comes through its properties.
		/// </summary>
		public void Initialize()
		{
		}

		public bool CanProcess(int messageType)
		{
			return this.MessageTypes.Contains(messageType);
		}

		public Message ProcessMessage(Message request)
		{
			int type = request.Header.MessageType;
			if (type == this.MessageTypes.Logon)
			{
				return this.Logon(request);
			}
			if (type == this.MessageTypes.QueryBeforeLogin)
			{
				QueryBeforeLoginContract query = this.Serializer.ParseBody<QueryBeforeLoginContract>(request);
				string answer = this.Authenticator.BuildReply(new AgileIPE(request.GetSourceEndPoint()), query.QueryType, query.Content);
				return this.Reply(request, new ResQueryBeforeLoginContract { Response = answer });
			}
			if (type == this.MessageTypes.QueryOnline)
			{
				QueryOnlineContract query = this.Serializer.ParseBody<QueryOnlineContract>(request);
				return this.Reply(request, new ResOnlineContract { Online = this.IsOnline(query.UserID) });
			}
			if (type == this.MessageTypes.QueryOnlines)
			{
				Dictionary<string, bool> onlines = new Dictionary<string, bool>();
				foreach (string userID in this.Serializer.ParseBody<List<string>>(request) ?? new List<string>())
				{
					onlines[userID] = this.IsOnline(userID);
				}
				return this.Reply(request, onlines);
			}
			if (type == this.MessageTypes.GetAllOnlineUsers)
			{
				return this.Reply(request, new ResUsersContract(this.UserManager.GetOnlineUserList()));
			}
			if (type == this.MessageTypes.KickOut)
			{
				// The user hears why before his connection is closed.
				KickOutContract kick = this.Serializer.ParseBody<KickOutContract>(request);
				Message notify = this.Serializer.CreateMessage<ContactMessage>(request.Header.UserID, this.MessageTypes.BeingKickedOutNotify, null, kick.UserBeKickedOut);
				this.MessageChannel.SendMessage(true, notify, kick.UserBeKickedOut, ActionTypeOnChannelIsBusy.Continue);
				this.UserManager.ForceUserOffline(kick.UserBeKickedOut, request.Header.UserID);
			}
			// A heartbeat needs no answer: the user manager saw it arrive.
			return null;
		}

		/// <summary>
		/// As the routers of the tree broadcast it: the text as UTF-8 in a customised information of
		/// type 121 from the server's own ID to every online user.
		/// </summary>
		public void BroadcastMessageToUsers(string info)
		{
			CustomizeMessageTypeRoom customize = new CustomizeMessageTypeRoom();
			customize.Initialize();
			foreach (string userID in this.UserManager.GetOnlineUserList())
			{
				Message message = this.Serializer.CreateMessage<BinaryInformationContract>(ResourceCipher.ReadEmbeddedString(23612), customize.InformationBySend, new BinaryInformationContract(121, System.Text.Encoding.UTF8.GetBytes(info)), userID);
				this.MessageChannel.SendMessage(true, message, userID, ActionTypeOnChannelIsBusy.Continue);
			}
		}

		private bool IsOnline(string userID)
		{
			return this.OnlineChecker.IsUserOnLine(userID) || (this.UserOnlineService != null && this.UserOnlineService.IsUserOnline(userID));
		}

		private Message Reply<T>(Message request, T body)
		{
			return this.Serializer.CreateMessage<T>(this.Serializer.CreateResponseHeader(request.Header), body);
		}

		/// <summary>
		/// The authenticator decides with the client's system token, the user ID of the message and the
		/// password; a refusal carries its cause back and leaves the connection unbound.
		/// </summary>
		private Message Logon(Message request)
		{
			ReqLogonContract contract = this.Serializer.ParseBody<ReqLogonContract>(request);
			string userID = request.Header.UserID;
			string cause = null;
			bool passed = contract != null && this.Authenticator.VerifyUser(contract.SystemToken, userID, contract.Password, out cause);
			if (passed)
			{
				CbGeneric<string, IPEndPoint> handler = this.UserEndPointReported;
				if (handler != null)
				{
					handler(userID, request.GetSourceEndPoint());
				}
			}
			// The engine serves P2P itself (its P2P session handler is always in its chain, its user manager's P2P
			// server is its own connection server), so the reply enables P2P with the server as P2P server: the
			// client then builds the P2P session its meeting client asks before each frame it sends.
			return this.Reply(request, new ResLogonContract(passed ? LogonResult.Succeed : LogonResult.Failed, cause, true, false, true));
		}
	}
}
