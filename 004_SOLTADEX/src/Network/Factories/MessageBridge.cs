// Stand-in: the cluster platform server (ACMS), a server that commands the machines of a cluster, which
// ConnectionFactory.CreateServerContext builds and this tree does not hold. It listens on the given port
// and holds the registered servers in the project's ServerRegistry2; it speaks no protocol, so no server
// registers through it and it relays no message between servers.
using System.Net;
using System.Net.Sockets;
using App.ServerRegistry;
using SOLTADEX.Communication.Platform.Core;
using SOLTADEX.Communication.Platform.Platform;

namespace Network.Factories
{
	internal class MessageBridge : Transfers.ChannelBase, ServerRouting.IMessageSender
	{
		private readonly TcpListener listener;

		private readonly ServerRegistry2 serverRegistry;

		public event ESBasic.CbGeneric<string, string, int> MessageTransfered;

		/// <exception cref="SocketException">The port cannot be bound.</exception>
		internal MessageBridge(int localPort, EngineMode engineMode, IServerTokenAssigner serverTokenAssigner)
		{
			this.listener = new TcpListener(IPAddress.Any, localPort);
			this.listener.Start();
			this.serverRegistry = new ServerRegistry2(engineMode, new ESBasic.Loggers.EmptyAgileLogger());
		}

		public global::ServerRegistry.Connection GetTransferState()
		{
			return this.serverRegistry;
		}

		public ServerRouting.IMessageSender GetProgress()
		{
			return this;
		}

		/// <summary>
		/// The users on the registered servers, as each server last reported its count.
		/// </summary>
		public int GetOnlineUserCount()
		{
			int count = 0;
			foreach (ApplicationServerInfo server in this.serverRegistry.GetAllServers())
			{
				count += server.OnlineUserCount;
			}
			return count;
		}

		public void Close()
		{
			this.listener.Stop();
			this.serverRegistry.StopEngine();
		}
	}
}
