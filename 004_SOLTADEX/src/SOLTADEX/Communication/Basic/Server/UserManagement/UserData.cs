using System;
using System.Net;
using ESBasic;

namespace SOLTADEX.Communication.Basic.Server.UserManagement
{
	/// <summary>
	/// The server's record of one online user: where the user connects from, since when, its client
	/// type, P2P address and tag.
	/// </summary>
	public class UserData
	{
		private event CbGeneric<UserData> tagChanged;

		public UserData(string userID, IPEndPoint address, string appServerID, ClientType clientType, DateTime timeLogon)
		{
			this.UserID = userID;
			this.Address = address;
			this.AppServerID = appServerID;
			this.ClientType = clientType;
			this.TimeLogon = timeLogon;
		}

		public string UserID { get; private set; }

		public IPEndPoint Address { get; private set; }

		public string AppServerID { get; private set; }

		public ClientType ClientType { get; private set; }

		public DateTime TimeLogon { get; private set; }

		public P2PAddress P2PAddress { get; set; }

		public byte[] Tag { get; private set; }

		public void SetP2PAddress(P2PAddress address)
		{
			this.P2PAddress = address;
		}

		public void AddTagChangedHandler(CbGeneric<UserData> handler)
		{
			this.tagChanged += handler;
		}

		/// <summary>
		/// Stores the tag and tells the handlers added with AddTagChangedHandler.
		/// </summary>
		public void SetTag(byte[] tag)
		{
			this.Tag = tag;
			if (this.tagChanged != null)
			{
				this.tagChanged(this);
			}
		}
	}
}
