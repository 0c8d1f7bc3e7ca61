namespace SOLTADEX.Communication.Plus.Application.P2PSession
{
	/// <summary>
	/// Message types of P2P session negotiation.
	/// Each code is an offset that Initialize shifts by StartKey (400); server and client build the same room.
	/// </summary>
	public class P2PSessionMessageTypeRoom : SOLTADEX.Communication.Plus.Core.BaseMessageTypeRoom
	{
		public P2PSessionMessageTypeRoom() : base(400)
		{
		}

		public int P2PLogon { get; set; } = 1;
		public int ReqUserData { get; set; } = 2;
		public int InviteTcpP2P { get; set; } = 3;
		public int InviteUdpP2P { get; set; } = 4;
		public int GetMyPublicIPE { get; set; } = 5;
		public int Help4UDP_FeedbackVacancy { get; set; } = 6;
		public int Help4UDP_SynAck { get; set; } = 7;
		public int Help4UDP_Exit { get; set; } = 8;
		public int Help4UDP_PMTUTestAck { get; set; } = 9;
		public int TcpP2PChannelTest { get; set; } = 10;

		/// <summary>
		/// The replies a client waits for: they go to its response queue, not to a handler.
		/// </summary>
		public override System.Collections.Generic.IList<int> PushKeyList
		{
			get { return new System.Collections.Generic.List<int> { this.ReqUserData, this.GetMyPublicIPE }; }
		}
	}
}
