namespace SOLTADEX.Communication.Plus.Application.Basic
{
	/// <summary>
	/// Message types of the basic protocol: logon, heartbeat, pings, kick-out, online queries.
	/// Each code is an offset that Initialize shifts by StartKey (100); server and client build the same room.
	/// </summary>
	public class BasicMessageTypeRoom : SOLTADEX.Communication.Plus.Core.BaseMessageTypeRoom
	{
		public BasicMessageTypeRoom() : base(100)
		{
		}

		public int Logon { get; set; } = 1;
		public int HeartBeat { get; set; } = 2;
		public int QueryBeforeLogin { get; set; } = 3;
		public int KickOut { get; set; } = 4;
		public int BeingKickedOutNotify { get; set; } = 5;
		public int BeingPushedOutNotify { get; set; } = 6;
		public int CallClient { get; set; } = 7;
		public int GetAllOnlineUsers { get; set; } = 8;
		public int GetMyIPE { get; set; } = 9;
		public int GetUserIPE { get; set; } = 10;
		public int QueryOnline { get; set; } = 11;
		public int QueryOnlines { get; set; } = 12;
		public int PingByServer { get; set; } = 13;
		public int PingByP2PChannel { get; set; } = 14;
		public int PingAck { get; set; } = 15;

		/// <summary>
		/// The replies a client waits for: they go to its response queue, not to a handler.
		/// </summary>
		public override System.Collections.Generic.IList<int> PushKeyList
		{
			get { return new System.Collections.Generic.List<int> { this.Logon, this.QueryBeforeLogin, this.GetAllOnlineUsers, this.GetMyIPE, this.GetUserIPE, this.QueryOnline, this.QueryOnlines, this.PingAck }; }
		}
	}
}
