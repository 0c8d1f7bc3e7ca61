namespace SOLTADEX.Communication.Plus.Application.CustomizeInfo
{
	/// <summary>
	/// Message types of customised information: send, post, ack, request/response, blobs, client time.
	/// Each code is an offset that Initialize shifts by StartKey (200); server and client build the same room.
	/// </summary>
	public class CustomizeMessageTypeRoom : SOLTADEX.Communication.Plus.Core.BaseMessageTypeRoom
	{
		public CustomizeMessageTypeRoom() : base(200)
		{
		}

		public int InformationBySend { get; set; } = 1;
		public int InformationByPost { get; set; } = 2;
		public int InformationNeedAck { get; set; } = 3;
		public int Ack { get; set; } = 4;
		public int Request { get; set; } = 5;
		public int Response { get; set; } = 6;
		public int BlobInformation { get; set; } = 7;
		public int BlobByRapidEngine { get; set; } = 8;
		public int BlobQuery { get; set; } = 9;
		public int BlobQueryResult { get; set; } = 10;
		public int GetClientTimeRequest { get; set; } = 11;
		public int GetClientTimeResponse { get; set; } = 12;

		/// <summary>
		/// The replies a client waits for: they go to its response queue, not to a handler.
		/// </summary>
		public override System.Collections.Generic.IList<int> PushKeyList
		{
			get { return new System.Collections.Generic.List<int> { this.Ack, this.Response }; }
		}
	}
}
