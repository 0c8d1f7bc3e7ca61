/*
 * Keeps the membership of one group chat for the local user, with a VideoChatUnit for each other
 * member keyed by user ID and the local user's own unit created only when first read. Members
 * arrive through the constructor, AddMember or SyncMembers and leave through RemoveMember or
 * SyncMembers. Adds and removals after construction raise both the plain and the group-tagged
 * events. CloseAll closes the units but leaves the map intact.
 */
using ChatUnits;
using ESBasic.ObjectManagement.Managers;
using SOLTADEX.Contracts;
using SOLTADEX.Passive.MultiChat;
using System.Collections.Generic;

namespace GroupChat
{
	internal class ChatSession : IChatGroup
	{
		private string myUserID;

		private SafeDictionary<string, IChatUnit> otherMembers;

		private IChatUnit myChatUnit;

		public IChatUnit MyChatUnit
		{
			get
			{
				if (myChatUnit == null)
				{
					// Built on first read, using the chatType fixed in the constructor.
					myChatUnit = new VideoChatUnit(myUserID, chatType);
				}
				return myChatUnit;
			}
			set
			{
				myChatUnit = value;
			}
		}

		public event ESBasic.CbGeneric<IChatUnit> SomeoneJoin;

		public event ESBasic.CbGeneric<string, IChatUnit> SomeoneJoin2;

		public event ESBasic.CbGeneric<string> SomeoneExit;

		public event ESBasic.CbGeneric<string, string> SomeoneExit2;

		internal ChatSession(string myUserID, string groupID, ChatType chatType, List<string> memberIDs)
		{
			otherMembers = new SafeDictionary<string, IChatUnit>();
			this.groupID = "";
			this.chatType = ChatType.Audio;
			this.myUserID = myUserID;
			this.groupID = groupID;
			this.chatType = chatType;
			foreach (string item in memberIDs)
			{
				// The local user never goes into otherMembers; GetMember serves it from MyChatUnit
				// instead.
				if (item != this.myUserID)
				{
					VideoChatUnit unit = new VideoChatUnit(item, this.chatType);
					otherMembers.Add(item, unit);
				}
			}
		}

		internal void AddMember(string memberID)
		{
			if (memberID == myUserID)
			{
				return;
			}
			// A known ID returns early, so join events never fire twice for one member.
			if (otherMembers.Contains(memberID))
			{
				return;
			}
			VideoChatUnit unit = new VideoChatUnit(memberID, chatType);
			otherMembers.Add(memberID, unit);
			if (SomeoneJoin != null)
			{
				SomeoneJoin(unit);
			}
			if (SomeoneJoin2 != null)
			{
				SomeoneJoin2(groupID, unit);
			}
		}

		internal void RemoveMember(string memberID)
		{
			if (memberID == myUserID)
			{
				return;
			}
			VideoChatUnit unit = (VideoChatUnit)otherMembers.Get(memberID);
			if (unit == null)
			{
				return;
			}
			// The unit is marked closed and removed before the exit events fire.
			unit.MarkClosed();
			otherMembers.Remove(memberID);
			if (SomeoneExit != null)
			{
				SomeoneExit(memberID);
			}
			if (SomeoneExit2 != null)
			{
				SomeoneExit2(groupID, memberID);
			}
		}

		private string groupID;

		private ChatType chatType;

		public string GroupID
		{
			get
			{
				return groupID;
			}
		}

		public ChatType ChatType
		{
			get
			{
				return chatType;
			}
		}

		public List<IChatUnit> GetOtherMembers()
		{
			return otherMembers.GetAllReadonly();
		}

		public IChatUnit GetMember(string memberID)
		{
			return (!(memberID == myUserID)) ? otherMembers.Get(memberID) : MyChatUnit;
		}

		public void CloseAll()
		{
			foreach (VideoChatUnit item in otherMembers.GetAllReadonly())
			{
				item.Close();
			}
			// The check keeps CloseAll from creating an own unit that was never read.
			if (myChatUnit != null)
			{
				((VideoChatUnit)myChatUnit).Close();
			}
		}

		public void SyncMembers(List<string> memberIDs)
		{
			foreach (string item in memberIDs)
			{
				if (!otherMembers.Contains(item))
				{
					AddMember(item);
				}
			}
			// For example, with members {A,B} and memberIDs {B,C}, the first loop adds C and this
			// loop removes A, leaving {B,C}.
			foreach (string key in otherMembers.GetKeyList())
			{
				if (!memberIDs.Contains(key))
				{
					RemoveMember(key);
				}
			}
		}
	}
}
