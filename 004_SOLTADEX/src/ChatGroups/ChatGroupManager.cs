using System;
using System.Collections.Generic;
using System.Net;
using ESBasic.ObjectManagement.Managers;
using SOLTADEX.Contracts;
using SOLTADEX.Passive;
using SOLTADEX.Passive.MultiChat;
using SOLTADEX.Service4Web;
using Messaging;
namespace ChatGroups
{
	class ChatGroupManager
	{
		private ObjectManager<string, IChatGroup> chatGroups = new ObjectManager<string, IChatGroup>();

		private IPEndPoint serverEndPoint;

		private MessageSender messageSender;

		private static ChatGroupManager instance;

		/// <summary>
		/// The instance is created on the first call and then reused.
		/// </summary>
		public static ChatGroupManager GetInstance()
		{
			if (instance == null)
			{
				instance = new ChatGroupManager();
			}
			return instance;
		}

		/// <summary>
		/// Must run before any join, exit or member event, since they all send to this endpoint.
		/// </summary>
		public  void Initialize(MessageSender udpClient, IPEndPoint NetCoreServerEP)
		{
			messageSender = udpClient;
			serverEndPoint = NetCoreServerEP;
		}

		public  void ClearGroups()
		{
			chatGroups.Clear();
		}

		public  void JoinChatGroup(string chatGroupID, ChatType ctType)
		{
			IChatGroup chatGroup;
			// Join runs on every call, even for a group already held.
			chatGroup = SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().ChatGroupEntrance.Join(ctType, chatGroupID);
			// Handlers are attached only on the first join of an ID, so repeated joins don't
			// double the member reports.
			if (!chatGroups.Contains(chatGroupID))
			{
				chatGroups.Add(chatGroup.GroupID, chatGroup);
				chatGroup.SomeoneJoin2 += OnSomeoneJoin;
				chatGroup.SomeoneExit2 += OnSomeoneExit;
			}
			List<string> list = new List<string>();
			foreach (SOLTADEX.Passive.MultiChat.IChatUnit item in chatGroup.GetOtherMembers())
			{
				list.Add(item.MemberID);
			}
			SOLTADEX.Service4Web.ChatGroupContract contract = new SOLTADEX.Service4Web.ChatGroupContract
			{
				ChatType = ctType,
				GroupID = chatGroup.GroupID,
				CurrentMemberID = chatGroup.MyChatUnit.MemberID,
				OtherMemberIDs = list
			};
			// The server is sent the current members on every join, including a repeated one.
			messageSender.SendContract(serverEndPoint, 107, contract);
		}

		public  void ExitChatGroup(string chatGroupID, ChatType ctType)
		{
			SOLTADEX.Passive.MultimediaManagerFactory.GetSingleton().ChatGroupEntrance.Exit(ctType, chatGroupID);
			chatGroups.Remove(chatGroupID);
		}

		private void OnSomeoneExit(string chatGroupID, string memberID)
		{
			GroupMemberChangedContract contract;
			contract = new GroupMemberChangedContract();
			contract.MemberID = memberID;
			contract.GroupID = chatGroupID;
			contract.IsJoin = false;
			// Exits are reported as message 106 and joins as 105, with IsJoin matching.
			messageSender.SendContract(serverEndPoint, 106, contract);
		}

		private void OnSomeoneJoin(string chatGroupID, SOLTADEX.Passive.MultiChat.IChatUnit memUnit)
		{
			GroupMemberChangedContract contract;
			contract = new GroupMemberChangedContract();
			contract.MemberID = memUnit.MemberID;
			contract.GroupID = chatGroupID;
			contract.IsJoin = true;
			messageSender.SendContract(serverEndPoint, 105, contract);
		}
	}
}
