using Bounds;
using Routing;

namespace P2PSessionClient
{
	/// <summary>
	/// The file chunk bounds for a destination user once the client has P2P channels: a user with an
	/// open P2P channel gets chunks of P2PChunkSize, any other user the server path's ServerChunkSize
	/// (the size the server's own ChunkFactory uses).
	/// </summary>
	internal class P2PChunkPolicy : ChunkFactoryBase
	{
		private const int ServerChunkSize = 2048;
		private const int P2PChunkSize = 8192;

		private P2PConnectionManager p2pManager;

		public P2PChunkPolicy(P2PConnectionManager p2pManager)
		{
			this.p2pManager = p2pManager;
		}

		public BoundsPair GetBounds(string destUserID)
		{
			int chunkSize = this.p2pManager.IsP2PChannelExist(destUserID) ? P2PChunkSize : ServerChunkSize;
			return new BoundsPair(chunkSize, 0);
		}
	}
}
