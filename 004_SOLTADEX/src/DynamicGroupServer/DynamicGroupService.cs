/*
 * Keeps a registry of dynamic groups on the server and turns client requests and connection
 * changes into membership updates, notify messages and listener callbacks. Collaborators arrive
 * through write-only properties. Initialize then hooks the connection manager, so those properties
 * must be set before Initialize or ProcessMessage runs. ProcessMessage dispatches on message type,
 * changes the shared GroupRegistry, sends notices through the channel handler and raises the
 * delegates that the Add/Remove listener methods maintain. Public methods such as
 * JoinBroadcastGroup, LeaveBroadcastGroup and RenameGroup reach the same private helpers with a
 * null operator ID.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using BroadcastGroups;
using ESBasic;
using ESBasic.Loggers;
using GroupMembership;
using GroupModel;
using Messaging.Handlers;
using Localization;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application.DynamicGroup;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using UserSessions;

namespace DynamicGroupServer
{
	/// <summary>
	/// Serves both as the handler for the group message types and as a broadcast hub. The
	/// Broadcasting.Broadcaster members are explicit interface implementations that use the same
	/// registry and channel handler.
	/// </summary>
	internal class DynamicGroupService : IMessageHandler, IBroadcastHub, Broadcasting.Broadcaster
	{
		/// <summary>
		/// Starts with an empty registry and a do-nothing logger, so the logger field is non-null
		/// before any Logger assignment.
		/// </summary>
		public DynamicGroupService()
		{
			this.groupRegistry = new GroupRegistry();
			this.logger = new EmptyAgileLogger();
		}

		/// <summary>
		/// Holds all group membership, labels and marks. Every handler reads or writes it, and it
		/// is the only group state the class keeps.
		/// </summary>
		private GroupRegistry groupRegistry;

		private DynamicGroupMessageTypeRoom messageTypeRoom;

		private MessageCodec serializer;

		private IUserManager userManager;

		private IConnectionManager connectionManager;

		private IChannelHandler channelHandler;

		private IMemberDirectory memberDirectory;

		private IAgileLogger logger;

		/// <summary>
		/// Raised with the group ID when AddToGroup or AddGroupMembers returns true. Handlers are
		/// added and removed through AddConnectedListener and RemoveConnectedListener.
		/// </summary>
		private CbGeneric<string> groupCreated;

		/// <summary>
		/// Raised with the group ID when RemoveFromGroup returns true on a QuitGroup request, or
		/// when RemoveGroupMembers returns true. Handlers are added and removed through
		/// AddDisconnectedListener and RemoveDisconnectedListener.
		/// </summary>
		private CbGeneric<string> groupDestroyed;

		/// <summary>
		/// Raised as (group ID, user ID) after every JoinGroup request. Handlers are managed by
		/// AddPeerJoinedListener and RemovePeerJoinedListener.
		/// </summary>
		private CbGeneric<string, string> memberJoined;

		/// <summary>
		/// Raised as (group ID, user ID) after a QuitGroup request, but not when a disconnect
		/// removes the user. Handlers are managed by AddPeerLeftListener and
		/// RemovePeerLeftListener.
		/// </summary>
		private CbGeneric<string, string> memberQuit;

		/// <summary>
		/// Raised as (group ID, added members, operator ID) at the end of AddMembersToGroup.
		/// Handlers are managed by AddRoomMessageListener and RemoveRoomMessageListener.
		/// </summary>
		private CbGeneric<string, List<string>, string> membersPulled;

		/// <summary>
		/// Raised as (group ID, removed members, operator ID) by RemoveMembersFromGroup, before any
		/// group-destroyed callback. Handlers are managed by AddRoomUpdateListener and
		/// RemoveRoomUpdateListener.
		/// </summary>
		private CbGeneric<string, List<string>, string> membersRemoved;

		/// <summary>
		/// Raised as (group ID, tag, operator ID) by ChangeGroupTag, but only when a member list
		/// was found. Handlers are managed by AddErrorListener and RemoveErrorListener.
		/// </summary>
		private CbGeneric<string, string, string> groupTagChanged;

		/// <summary>
		/// Raised for each incoming Broadcast request with sender, group ID, information type,
		/// content and tag, before the message is forwarded to members.
		/// </summary>
		public event CbGeneric<string, string, int, byte[], string> BroadcastReceived;

		/// <summary>
		/// Backs the explicit Broadcasting.Broadcaster event. It gets the same broadcast data as
		/// BroadcastReceived minus the tag, and is raised right after it.
		/// </summary>
		private CbGeneric<string, string, int, byte[]> broadcastReceived4;

		event CbGeneric<string, string, int, byte[]> Broadcasting.Broadcaster.BroadcastReceived
		{
			add { broadcastReceived4 += value; }
			remove { broadcastReceived4 -= value; }
		}

		bool Broadcasting.Broadcaster.GroupNotifyEnabled { get; set; }

		bool Broadcasting.Broadcaster.UseGroupNotifyThread { get; set; }

		public DynamicGroupMessageTypeRoom MessageTypeRoom
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				messageTypeRoom = value;
			}
		}

		public MessageCodec Serializer
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				serializer = value;
			}
		}

		public IUserManager UserManager
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				userManager = value;
			}
		}

		public IConnectionManager ConnectionManager
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				connectionManager = value;
			}
		}

		public IChannelHandler ChannelHandler
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return channelHandler;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				channelHandler = value;
			}
		}

		public IMemberDirectory MemberDirectory
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				memberDirectory = value;
			}
		}

		public IAgileLogger Logger
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				// A null value is swapped for a do-nothing logger, so the field never holds null.
				IAgileLogger agileLogger = value;
				if (value == null)
				{
					agileLogger = new EmptyAgileLogger();
				}
				logger = agileLogger;
			}
		}

		/// <summary>
		/// Adds the handler to groupCreated without a lock. It combines the handler into the value
		/// it read, then CompareExchange stores the result only if the field still holds that
		/// value. If another thread changed the field meanwhile, the loop retries with the newer
		/// list, so a concurrent subscription is not lost. Combining into a null field yields just
		/// the handler.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddConnectedListener(CbGeneric<string> handler)
		{
			CbGeneric<string> current = groupCreated;
			CbGeneric<string> previous;
			do
			{
				previous = current;
				CbGeneric<string> combined = (CbGeneric<string>)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref groupCreated, combined, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Uses the same compare-and-swap loop with Delegate.Remove. Removing a handler that was
		/// never added leaves the list unchanged, and removing the last one leaves the field null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveConnectedListener(CbGeneric<string> handler)
		{
			CbGeneric<string> current = groupCreated;
			CbGeneric<string> previous;
			do
			{
				previous = current;
				CbGeneric<string> remaining = (CbGeneric<string>)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref groupCreated, remaining, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Uses the lock-free add loop of AddConnectedListener, applied to groupDestroyed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddDisconnectedListener(CbGeneric<string> handler)
		{
			CbGeneric<string> current = groupDestroyed;
			CbGeneric<string> previous;
			do
			{
				previous = current;
				CbGeneric<string> combined = (CbGeneric<string>)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref groupDestroyed, combined, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Uses the lock-free remove loop, applied to groupDestroyed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveDisconnectedListener(CbGeneric<string> handler)
		{
			CbGeneric<string> current = groupDestroyed;
			CbGeneric<string> previous;
			do
			{
				previous = current;
				CbGeneric<string> remaining = (CbGeneric<string>)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref groupDestroyed, remaining, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Uses the lock-free add loop, applied to memberJoined.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddPeerJoinedListener(CbGeneric<string, string> handler)
		{
			CbGeneric<string, string> current = memberJoined;
			CbGeneric<string, string> previous;
			do
			{
				previous = current;
				CbGeneric<string, string> combined = (CbGeneric<string, string>)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref memberJoined, combined, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Uses the lock-free remove loop, applied to memberJoined.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemovePeerJoinedListener(CbGeneric<string, string> handler)
		{
			CbGeneric<string, string> current = memberJoined;
			CbGeneric<string, string> previous;
			do
			{
				previous = current;
				CbGeneric<string, string> remaining = (CbGeneric<string, string>)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref memberJoined, remaining, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Uses the lock-free add loop, applied to memberQuit.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddPeerLeftListener(CbGeneric<string, string> handler)
		{
			CbGeneric<string, string> current = memberQuit;
			CbGeneric<string, string> previous;
			do
			{
				previous = current;
				CbGeneric<string, string> combined = (CbGeneric<string, string>)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref memberQuit, combined, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Uses the lock-free remove loop, applied to memberQuit.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemovePeerLeftListener(CbGeneric<string, string> handler)
		{
			CbGeneric<string, string> current = memberQuit;
			CbGeneric<string, string> previous;
			do
			{
				previous = current;
				CbGeneric<string, string> remaining = (CbGeneric<string, string>)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref memberQuit, remaining, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Uses the lock-free add loop, applied to membersPulled.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddRoomMessageListener(CbGeneric<string, List<string>, string> handler)
		{
			CbGeneric<string, List<string>, string> current = membersPulled;
			CbGeneric<string, List<string>, string> previous;
			do
			{
				previous = current;
				CbGeneric<string, List<string>, string> combined = (CbGeneric<string, List<string>, string>)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref membersPulled, combined, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Uses the lock-free remove loop, applied to membersPulled.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveRoomMessageListener(CbGeneric<string, List<string>, string> handler)
		{
			CbGeneric<string, List<string>, string> current = membersPulled;
			CbGeneric<string, List<string>, string> previous;
			do
			{
				previous = current;
				CbGeneric<string, List<string>, string> remaining = (CbGeneric<string, List<string>, string>)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref membersPulled, remaining, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Uses the lock-free add loop, applied to membersRemoved.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddRoomUpdateListener(CbGeneric<string, List<string>, string> handler)
		{
			CbGeneric<string, List<string>, string> current = membersRemoved;
			CbGeneric<string, List<string>, string> previous;
			do
			{
				previous = current;
				CbGeneric<string, List<string>, string> combined = (CbGeneric<string, List<string>, string>)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref membersRemoved, combined, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Uses the lock-free remove loop, applied to membersRemoved.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveRoomUpdateListener(CbGeneric<string, List<string>, string> handler)
		{
			CbGeneric<string, List<string>, string> current = membersRemoved;
			CbGeneric<string, List<string>, string> previous;
			do
			{
				previous = current;
				CbGeneric<string, List<string>, string> remaining = (CbGeneric<string, List<string>, string>)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref membersRemoved, remaining, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Uses the lock-free add loop, applied to groupTagChanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddErrorListener(CbGeneric<string, string, string> handler)
		{
			CbGeneric<string, string, string> current = groupTagChanged;
			CbGeneric<string, string, string> previous;
			do
			{
				previous = current;
				CbGeneric<string, string, string> combined = (CbGeneric<string, string, string>)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref groupTagChanged, combined, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// Uses the lock-free remove loop, applied to groupTagChanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveErrorListener(CbGeneric<string, string, string> handler)
		{
			CbGeneric<string, string, string> current = groupTagChanged;
			CbGeneric<string, string, string> previous;
			do
			{
				previous = current;
				CbGeneric<string, string, string> remaining = (CbGeneric<string, string, string>)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref groupTagChanged, remaining, previous);
			}
			while (current != previous);
		}

		/// <summary>
		/// ConnectionManager must be set first. Each call adds another pair of subscriptions, so
		/// calling it twice sends every online and offline notice twice.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Initialize()
		{
			connectionManager.UserDisconnected += OnUserDisconnected;
			connectionManager.UserConnected += OnUserConnected;
		}

		/// <summary>
		/// Tells every peer returned by GetPeers that the user came online, skipping the user's own
		/// ID if it appears among them. The registry is not changed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnUserConnected(string userID, string address)
		{
			List<string> peers = groupRegistry.GetPeers(userID);
			// This embedded string is the first argument of every message this class creates. One
			// message object is reused for all peers, with DestUserID rewritten before each send.
			Message notify = serializer.CreateMessage<UserContract>(ResourceCipher.ReadEmbeddedString(23612), messageTypeRoom.GroupmateOnlineNotify, new UserContract(userID));
			foreach (string peer in peers)
			{
				if (peer != userID)
				{
					notify.Header.DestUserID = peer;
					channelHandler.SendMessage(true, notify, peer, ActionTypeOnChannelIsBusy.Continue);
				}
			}
		}

		/// <summary>
		/// Sends the offline notice to peers as OnUserConnected does, then drops the user only from
		/// groups whose mark is set. For example, a user in marked G1 and unmarked G2 leaves G1 but
		/// stays in G2.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnUserDisconnected(string userID, string address)
		{
			List<string> peers = groupRegistry.GetPeers(userID);
			Message notify = serializer.CreateMessage<UserContract>(ResourceCipher.ReadEmbeddedString(23612), messageTypeRoom.GroupmateOfflineNotify, new UserContract(userID));
			foreach (string peer in peers)
			{
				if (peer != userID)
				{
					notify.Header.DestUserID = peer;
					channelHandler.SendMessage(true, notify, peer, ActionTypeOnChannelIsBusy.Continue);
				}
			}
			List<string> groups = groupRegistry.GetGroupsOfMember(userID);
			foreach (string groupID in groups)
			{
				if (groupRegistry.IsMarked(groupID))
				{
					groupRegistry.RemoveFromGroup(groupID, userID);
					// The quit notice goes to the members read after the removal, skipping the
					// departed user. This path raises none of the listener callbacks.
					Message quitNotify = serializer.CreateMessage<GroupNotifyContract>(ResourceCipher.ReadEmbeddedString(23612), messageTypeRoom.SomeoneQuitGroupNotify, new GroupNotifyContract(groupID, userID));
					// The group is gone once its last member has left.
					List<string> members = groupRegistry.GetMembers(groupID);
					if (members != null)
					{
						foreach (string member in members)
						{
							if (member != userID)
							{
								quitNotify.Header.DestUserID = member;
								channelHandler.SendMessage(true, quitNotify, member, ActionTypeOnChannelIsBusy.Continue);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true only for types contained in the message-type room, which are the types the
		/// branches of ProcessMessage test for.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool CanProcess(int messageType)
		{
			return messageTypeRoom.Contains(messageType);
		}

		/// <summary>
		/// Dispatches on the header's message type. Only GetOnlineGroupmates, GetGroupInfomation
		/// and GetMyGroups return a reply built from the request header. Every other branch, and
		/// any unmatched type, returns null after doing its sends.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public Message ProcessMessage(Message message)
		{
			Message result = null;
			if (message.Header.MessageType == messageTypeRoom.JoinGroup)
			{
				GroupContract groupContract = serializer.ParseBody<GroupContract>(message);
				// Members are looked up before the sender is added, and the loop tells each of
				// them except the sender. If GetMembers returns null, no join notice goes out but
				// the add still happens.
				List<string> members = groupRegistry.GetMembers(groupContract.GroupID);
				bool created = groupRegistry.AddToGroup(groupContract.GroupID, message.Header.UserID);
				Message notify = serializer.CreateMessage<GroupNotifyContract>(ResourceCipher.ReadEmbeddedString(23612), messageTypeRoom.SomeoneJoinGroupNotify, new GroupNotifyContract(groupContract.GroupID, message.Header.UserID));
				if (members != null)
				{
					foreach (string member in members)
					{
						if (member != message.Header.UserID)
						{
							notify.Header.DestUserID = member;
							channelHandler.SendMessage(true, notify, member, ActionTypeOnChannelIsBusy.Continue);
						}
					}
				}
				// Group-created listeners run before member-joined listeners, so a handler sees
				// the group announced before its first member.
				if (created)
				{
					if (groupCreated != null)
					{
						groupCreated(groupContract.GroupID);
					}
				}
				if (memberJoined != null)
				{
					memberJoined(groupContract.GroupID, message.Header.UserID);
				}
				result = null;
			}
			else if (message.Header.MessageType == messageTypeRoom.SetGroupTag)
			{
				SetGroupTagContract setGroupTagContract = serializer.ParseBody<SetGroupTagContract>(message);
				// The sender is passed as the operator, so ChangeGroupTag skips the sender when
				// sending the tag notice.
				ChangeGroupTag(setGroupTagContract.GroupID, setGroupTagContract.Tag, message.Header.UserID);
				result = null;
			}
			else if (message.Header.MessageType == messageTypeRoom.GetOnlineGroupmates)
			{
				List<string> peers = groupRegistry.GetPeers(message.Header.UserID);
				// Peers are filtered to those the connection manager reports online, and that list
				// becomes the reply body.
				List<string> onlinePeers = connectionManager.FilterOnlineUsers(peers);
				result = serializer.CreateMessage<List<string>>(serializer.CreateResponseHeader(message.Header), onlinePeers);
			}
			else if (message.Header.MessageType == messageTypeRoom.Broadcast)
			{
				BroadcastContract2 broadcastContract = serializer.ParseBody<BroadcastContract2>(message);
				if (BroadcastReceived != null)
				{
					BroadcastReceived(message.Header.UserID, broadcastContract.GroupID, broadcastContract.InformationType, broadcastContract.Content, broadcastContract.Tag);
				}
				if (broadcastReceived4 != null)
				{
					broadcastReceived4(message.Header.UserID, broadcastContract.GroupID, broadcastContract.InformationType, broadcastContract.Content);
				}
				// The incoming message itself is forwarded, with DestUserID rewritten for each
				// member other than the sender. The sender gets no reply.
				List<string> members = groupRegistry.GetMembers(broadcastContract.GroupID);
				if (members != null)
				{
					foreach (string member in members)
					{
						if (member != message.Header.UserID)
						{
							message.Header.DestUserID = member;
							channelHandler.SendMessage(true, message, member, ActionTypeOnChannelIsBusy.Continue);
						}
					}
				}
				result = null;
			}
			else if (message.Header.MessageType == messageTypeRoom.InviteJoinGroup)
			{
				// An invite only sends notices and does not change membership. The operator comes
				// from the contract body, not the header, and every listed member is notified with
				// no check against the current members.
				RecruitOrFireContract recruitOrFireContract = serializer.ParseBody<RecruitOrFireContract>(message);
				Group group = groupRegistry.GetGroup(recruitOrFireContract.GroupID);
				if (group == null)
				{
					result = null;
				}
				else
				{
					Message notify = serializer.CreateMessage<GroupNotifyContract2>(ResourceCipher.ReadEmbeddedString(23612), messageTypeRoom.InvitedJoinGroupNotify, new GroupNotifyContract2(group.ToGroupInformation(), recruitOrFireContract.OperatorID));
					foreach (string member in recruitOrFireContract.Members)
					{
						notify.Header.DestUserID = member;
						channelHandler.SendMessage(true, notify, member, ActionTypeOnChannelIsBusy.Continue);
					}
					result = null;
				}
			}
			else if (message.Header.MessageType == messageTypeRoom.PullIntoGroup)
			{
				RecruitOrFireContract recruitOrFireContract2 = serializer.ParseBody<RecruitOrFireContract>(message);
				// The sender is the operator here. AddMembersToGroup does the add, the notices and
				// the callbacks.
				AddMembersToGroup(recruitOrFireContract2.GroupID, recruitOrFireContract2.Members, message.Header.UserID);
				result = null;
			}
			else if (message.Header.MessageType == messageTypeRoom.RemoveFromGroup)
			{
				RecruitOrFireContract recruitOrFireContract3 = serializer.ParseBody<RecruitOrFireContract>(message);
				// The sender is the operator here. RemoveMembersFromGroup does the removal, the
				// notices and the callbacks.
				RemoveMembersFromGroup(recruitOrFireContract3.GroupID, recruitOrFireContract3.Members, message.Header.UserID);
				result = null;
			}
			else if (message.Header.MessageType == messageTypeRoom.QuitGroup)
			{
				GroupContract groupContract = serializer.ParseBody<GroupContract>(message);
				// Members are looked up before the removal, and the loop skips the leaving user.
				// Member-quit listeners run before group-destroyed listeners, the reverse of the
				// join order.
				List<string> members = groupRegistry.GetMembers(groupContract.GroupID);
				bool destroyed = groupRegistry.RemoveFromGroup(groupContract.GroupID, message.Header.UserID);
				Message notify = serializer.CreateMessage<GroupNotifyContract>(ResourceCipher.ReadEmbeddedString(23612), messageTypeRoom.SomeoneQuitGroupNotify, new GroupNotifyContract(groupContract.GroupID, message.Header.UserID));
				if (members != null)
				{
					foreach (string member in members)
					{
						if (member != message.Header.UserID)
						{
							notify.Header.DestUserID = member;
							channelHandler.SendMessage(true, notify, member, ActionTypeOnChannelIsBusy.Continue);
						}
					}
				}
				if (memberQuit != null)
				{
					memberQuit(groupContract.GroupID, message.Header.UserID);
				}
				if (destroyed)
				{
					if (groupDestroyed != null)
					{
						groupDestroyed(groupContract.GroupID);
					}
				}
				result = null;
			}
			else if (message.Header.MessageType == messageTypeRoom.GetGroupInfomation)
			{
				GroupContract groupContract2 = serializer.ParseBody<GroupContract>(message);
				Group group = groupRegistry.GetGroup(groupContract2.GroupID);
				// An unknown group is answered with no information.
				result = serializer.CreateMessage<GroupInformation>(serializer.CreateResponseHeader(message.Header), group == null ? null : group.ToGroupInformation());
			}
			else if (message.Header.MessageType == messageTypeRoom.GetMyGroups)
			{
				// Registry groups are extended with groups from the optional member directory.
				// AddRange does not remove duplicates, so a group known to both appears twice.
				// Without a directory, only registry groups are returned.
				List<string> groups = groupRegistry.GetGroupsOfMember(message.Header.UserID);
				if (memberDirectory != null)
				{
					List<string> moreGroups = memberDirectory.GetGroupsOfMember(message.Header.UserID);
					groups.AddRange(moreGroups);
				}
				result = serializer.CreateMessage<List<string>>(serializer.CreateResponseHeader(message.Header), groups);
			}
			else
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Passes a null operator ID, so ChangeGroupTag skips no member and listeners receive null
		/// as the operator.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RenameGroup(string groupID, string tag)
		{
			ChangeGroupTag(groupID, tag, null);
		}

		/// <summary>
		/// Stores the label first. If the group has no member list, the method returns there, and
		/// neither notices nor the callback occur. Otherwise every member except the operator gets
		/// the notice. For example, with members A, B, C and operator B, A and C are notified, then
		/// listeners get (groupID, tag, "B").
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ChangeGroupTag(string groupID, string tag, string operatorID)
		{
			groupRegistry.SetLabel(groupID, tag);
			List<string> members = groupRegistry.GetMembers(groupID);
			if (members == null)
			{
				return;
			}
			Message notify = serializer.CreateMessage<GroupTagChangedNotifyContract>(ResourceCipher.ReadEmbeddedString(23612), messageTypeRoom.GroupTagChangedNotify, new GroupTagChangedNotifyContract(groupID, tag, operatorID));
			foreach (string member in members)
			{
				if (member != operatorID)
				{
					notify.Header.DestUserID = member;
					channelHandler.SendMessage(true, notify, member, ActionTypeOnChannelIsBusy.Continue);
				}
			}
			if (groupTagChanged != null)
			{
				groupTagChanged(groupID, tag, operatorID);
			}
		}

		/// <summary>
		/// Adds the members with a null operator ID, so both notices and the membersPulled callback
		/// carry null as the operator.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void JoinBroadcastGroup(string groupID, List<string> members)
		{
			AddMembersToGroup(groupID, members, null);
		}

		/// <summary>
		/// Existing members are read before the add. The pulled members get PullIntoGroupNotify
		/// with the group information, and the earlier members get SomeonePullIntoGroupNotify
		/// listing the pulled ones. For example, if the group holds A and B and A pulls C and D, C
		/// and D get the group information, while A and B get (group, [C, D], A). Neither loop
		/// skips the operator.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddMembersToGroup(string groupID, List<string> newMembers, string operatorID)
		{
			List<string> list = groupRegistry.GetMembers(groupID);
			bool flag = groupRegistry.AddGroupMembers(groupID, newMembers);
			Group group = groupRegistry.GetGroup(groupID);
			Message pulledNotify = serializer.CreateMessage<GroupNotifyContract2>(ResourceCipher.ReadEmbeddedString(23612), messageTypeRoom.PullIntoGroupNotify, new GroupNotifyContract2(group.ToGroupInformation(), operatorID));
			foreach (string item in newMembers)
			{
				pulledNotify.Header.DestUserID = item;
				channelHandler.SendMessage(true, pulledNotify, item, ActionTypeOnChannelIsBusy.Continue);
			}
			Message someonePulledNotify = serializer.CreateMessage<RecruitOrFireContract>(ResourceCipher.ReadEmbeddedString(23612), messageTypeRoom.SomeonePullIntoGroupNotify, new RecruitOrFireContract(groupID, newMembers, operatorID));
			if (list != null)
			{
				foreach (string item2 in list)
				{
					someonePulledNotify.Header.DestUserID = item2;
					channelHandler.SendMessage(true, someonePulledNotify, item2, ActionTypeOnChannelIsBusy.Continue);
				}
			}
			// groupCreated fires before membersPulled, in the same order as the JoinGroup branch.
			if (flag)
			{
				if (groupCreated != null)
				{
					groupCreated(groupID);
				}
			}
			if (membersPulled != null)
			{
				membersPulled(groupID, newMembers, operatorID);
			}
		}

		/// <summary>
		/// Removes the members with a null operator ID, passed on to the notices and the
		/// membersRemoved callback.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void LeaveBroadcastGroup(string groupID, List<string> members)
		{
			RemoveMembersFromGroup(groupID, members, null);
		}

		/// <summary>
		/// Unlike the add path, removal happens first and the member list is read afterwards. The
		/// removed members get RemoveFromGroupNotify carrying the operator, and the listed members
		/// get SomeoneRemoveFromGroupNotify naming who went. For example, with A, B, C, D where A
		/// removes C and D, C and D are told, and A and B get (group, [C, D], A).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RemoveMembersFromGroup(string groupID, List<string> removedMembers, string operatorID)
		{
			bool flag = groupRegistry.RemoveGroupMembers(groupID, removedMembers);
			Message removedNotify = serializer.CreateMessage<GroupNotifyContract>(ResourceCipher.ReadEmbeddedString(23612), messageTypeRoom.RemoveFromGroupNotify, new GroupNotifyContract(groupID, operatorID));
			foreach (string item in removedMembers)
			{
				removedNotify.Header.DestUserID = item;
				channelHandler.SendMessage(true, removedNotify, item, ActionTypeOnChannelIsBusy.Continue);
			}
			List<string> list = groupRegistry.GetMembers(groupID);
			Message someoneRemovedNotify = serializer.CreateMessage<RecruitOrFireContract>(ResourceCipher.ReadEmbeddedString(23612), messageTypeRoom.SomeoneRemoveFromGroupNotify, new RecruitOrFireContract(groupID, removedMembers, operatorID));
			if (list != null)
			{
				foreach (string item2 in list)
				{
					someoneRemovedNotify.Header.DestUserID = item2;
					channelHandler.SendMessage(true, someoneRemovedNotify, item2, ActionTypeOnChannelIsBusy.Continue);
				}
			}
			if (membersRemoved != null)
			{
				membersRemoved(groupID, removedMembers, operatorID);
			}
			// membersRemoved runs before groupDestroyed, which fires only when RemoveGroupMembers
			// returned true.
			if (flag && groupDestroyed != null)
			{
				groupDestroyed(groupID);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<string> GetGroupMembers(string groupID)
		{
			return groupRegistry.GetMembers(groupID);
		}

		/// <summary>
		/// Does the same registry lookup as GetGroupsOfUser.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<string> GetJoinedGroups(string userID)
		{
			return groupRegistry.GetGroupsOfMember(userID);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<string> GetAllGroups()
		{
			return groupRegistry.GetGroupNames();
		}

		/// <summary>
		/// Sets the mark that OnUserDisconnected checks. Only marked groups lose a member when that
		/// member disconnects.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetGroupMuted(string groupID, bool marked)
		{
			groupRegistry.SetMarked(groupID, marked);
		}

		/// <summary>
		/// Goes straight to CreateGroup without sending any notices or running any listeners.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetGroupMembers(string groupID, List<string> members)
		{
			groupRegistry.CreateGroup(groupID, members);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<string> GetGroupsOfUser(string userID)
		{
			return groupRegistry.GetGroupsOfMember(userID);
		}

		/// <summary>
		/// Builds one broadcast message and hands the whole member list to a single SendMessage
		/// call, without per-member DestUserID changes or skipping anyone. A null or empty member
		/// list sends nothing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Broadcast(string groupID, int informationType, byte[] content, string tag)
		{
			List<string> list = groupRegistry.GetMembers(groupID);
			if (list != null && list.Count > 0)
			{
				BroadcastContract2 broadcastContract = new BroadcastContract2(groupID, informationType, content, tag);
				Message message = serializer.CreateMessage<BroadcastContract2>(ResourceCipher.ReadEmbeddedString(23612), messageTypeRoom.Broadcast, broadcastContract);
				channelHandler.SendMessage(true, message, list, ActionTypeOnChannelIsBusy.Continue);
			}
		}

		/// <summary>
		/// In this interface form of Broadcast, the prefix serves as the group ID and pipeID as the
		/// information type. The tag is null, and the caller's busy-channel action replaces the
		/// fixed Continue.
		/// </summary>
		void Broadcasting.Broadcaster.Broadcast(string prefix, int pipeID, byte[] bytes, ActionTypeOnChannelIsBusy actionOnChannelIsBusy)
		{
			List<string> list = groupRegistry.GetMembers(prefix);
			if (list != null && list.Count > 0)
			{
				Message message = serializer.CreateMessage<BroadcastContract2>(ResourceCipher.ReadEmbeddedString(23612), messageTypeRoom.Broadcast, new BroadcastContract2(prefix, pipeID, bytes, null));
				channelHandler.SendMessage(true, message, list, actionOnChannelIsBusy);
			}
		}
	}
}
