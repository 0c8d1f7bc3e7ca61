namespace SOLTADEX.Communication.Plus.Application.Contacts
{
	/// <summary>
	/// Message types of the contacts module.
	/// Each code is an offset that Initialize shifts by StartKey (500); server and client build the same room.
	/// </summary>
	public class ContactsMessageTypeRoom : SOLTADEX.Communication.Plus.Core.BaseMessageTypeRoom
	{
		public ContactsMessageTypeRoom() : base(500)
		{
		}

		public int ContactsConnectedNotify { get; set; } = 1;
		public int ContactsOfflineNotify { get; set; } = 2;
		public int BroadcastByServer { get; set; } = 3;
		public int BroadcastBlob { get; set; } = 4;
		public int GetContracts { get; set; } = 5;
		public int GetGroupMembers { get; set; } = 6;

		/// <summary>
		/// The replies a client waits for: they go to its response queue, not to a handler.
		/// </summary>
		public override System.Collections.Generic.IList<int> PushKeyList
		{
			get { return new System.Collections.Generic.List<int> { this.GetContracts, this.GetGroupMembers }; }
		}
	}
}
