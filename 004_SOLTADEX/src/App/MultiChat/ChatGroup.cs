using System;
using System.Collections.Generic;
using App.MultiChat.Units;

namespace App.MultiChat {
	/// <summary>
	/// Keeps one conference group: the local user's unit apart from the units of all other members.
	/// </summary>
	internal class ChatGroup : SOLTADEX.Passive.MultiChat.IChatGroup {
		private string myID;
		private ESBasic.ObjectManagement.Managers.SafeDictionary<string, SOLTADEX.Passive.MultiChat.IChatUnit> memberDictionary;

		private SOLTADEX.Passive.MultiChat.IChatUnit myChatUnit = null;
		public SOLTADEX.Passive.MultiChat.IChatUnit MyChatUnit {
			get {
				// The local unit is created lazily on first read, so CloseAllMembers closes it
				// only if it was read or set before.
				if (this.myChatUnit == null) {
					this.myChatUnit = new ChatUnit(this.myID, this.chatType);
				}
				return this.myChatUnit;
			}
			set { this.myChatUnit = value; }
		}

		///if someone let this chat group know that a new Member joins the group, it will raise this event.
		public event ESBasic.CbGeneric<SOLTADEX.Passive.MultiChat.IChatUnit> SomeoneJoin;

		///if someone let this chat group know that a new Member joins the group, it will raise this event.
		public event ESBasic.CbGeneric<string, SOLTADEX.Passive.MultiChat.IChatUnit> SomeoneJoin2;

		///if someone let this chat group know that a Member exits the group, it will raise this event.
		public event ESBasic.CbGeneric<string> SomeoneExit;

		///if someone let this chat group know that a Member exits the group, it will raise this event.
		public event ESBasic.CbGeneric<string, string> SomeoneExit2;

		private string groupID = "";
		private SOLTADEX.Contracts.ChatType chatType = SOLTADEX.Contracts.ChatType.Audio;

		#region internal methods

		internal ChatGroup(string myUserID, string chatGroupID, SOLTADEX.Contracts.ChatType type, List<string> memberList) {
			this.memberDictionary = new ESBasic.ObjectManagement.Managers.SafeDictionary<string, SOLTADEX.Passive.MultiChat.IChatUnit>();
			this.groupID = "";
			this.chatType = SOLTADEX.Contracts.ChatType.Audio;

			this.myID = myUserID;
			this.groupID = chatGroupID;
			this.chatType = type;

			// The local user is left out, so the dictionary holds only the other members.
			foreach (string memberID in memberList) {
				if (memberID == this.myID) {
					continue;
				} else {
					ChatUnit unit = new ChatUnit(memberID, this.chatType);
					this.memberDictionary.Add(memberID, unit);
				}
			}
		}
		///添加一个新成员
		internal void AddMember(string memberID) {
			ChatUnit unit;
			if (memberID == this.myID) {
				return;
			} else {
				// A duplicate join is ignored and raises no event, so a repeated notice for the
				// same member is harmless.
				if (this.memberDictionary.Contains(memberID)) {
					return;
				} else {
					unit = new ChatUnit(memberID, this.chatType);
					this.memberDictionary.Add(memberID, unit);
				}
			}

			if (this.SomeoneJoin != null) {
				this.SomeoneJoin(unit);
			}

			if (this.SomeoneJoin2 != null) {
				this.SomeoneJoin2(this.groupID, unit);
			}
		}

		///移除一个Member。
		internal void RemoveMember(string memberID) {
			if (memberID == this.myID) {
				return;
			} else {
				ChatUnit unit = (ChatUnit)this.memberDictionary.Get(memberID);
				if (unit == null) {
					return;
				} else {
					// The unit is marked closed before it leaves the dictionary and before the
					// exit events fire, so handlers see a unit already closed.
					unit.MarkClosed();
					this.memberDictionary.Remove(memberID);
				}
			}

			if (this.SomeoneExit != null) {
				this.SomeoneExit(memberID);
			}
			if (this.SomeoneExit2 != null) {
				this.SomeoneExit2(this.groupID, memberID);
			}
		}
		#endregion  internal methods

		public string GroupID {
			get {
				return this.groupID;
			}
		}

		public SOLTADEX.Contracts.ChatType ChatType {
			get {
				return this.chatType;
			}
		}

		///得到自己外的所有其他Member集合。
		public List<SOLTADEX.Passive.MultiChat.IChatUnit> GetOtherMembers() {
			return this.memberDictionary.GetAllReadonly();
		}
		///根据ID得到Member。
		public SOLTADEX.Passive.MultiChat.IChatUnit GetMember(string memberID) {
			SOLTADEX.Passive.MultiChat.IChatUnit unit;
			// Asking for the local user's own ID returns the local unit, which is not in the
			// dictionary.
			if (memberID == this.myID) {
				unit = this.MyChatUnit;
			} else {
				unit = this.memberDictionary.Get(memberID);
			}
			return unit;
		}

		///释放该类所占用的所有资源。
		public void CloseAllMembers() {
			foreach (ChatUnit unit in this.memberDictionary.GetAllReadonly()) {
				unit.Close();
			}

			// Only closed if it was ever created or assigned; reading MyChatUnit here would create
			// a unit just to close it.
			if (this.myChatUnit != null) {
				((ChatUnit)this.myChatUnit).Close();
			}
		}

		public void SyncMembers(List<string> memberList) {
			///添加新的成员
			foreach (string memberID in memberList) {
				// The local user is never stored in the dictionary, so myID always passes this
				// check; AddMember then skips it.
				if (!this.memberDictionary.Contains(memberID)) {
					this.AddMember(memberID);
				}
			}

			///移除不存在的成员
			foreach (string existingID in this.memberDictionary.GetKeyList()) {
				if (!memberList.Contains(existingID)) {
					this.RemoveMember(existingID);
				}
			}

		}
	}
}
