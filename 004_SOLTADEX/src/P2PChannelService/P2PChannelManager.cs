using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ESBasic;
using ESBasic.Loggers;
using ESBasic.ObjectManagement.Managers;
using IdListMessages;
using Messages;
using P2PSessionClient;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Plus.Application.P2PSession;

namespace P2PChannelService
{
	/// <summary>
	/// The direct (UDP) half of the client's P2P channels. One UDP socket; a channel to a user opens when
	/// a hello sent to the user's registered UDP address (the private one when both sides share a
	/// public IP) is answered. Messages go one per datagram; a received one is handed to the client
	/// connection's dispatcher like one from the server. No NAT traversal beyond that exchange.
	/// Datagram: one kind byte, then the sender's user ID (hello, answer, bye) or the message bytes.
	/// </summary>
	internal class P2PChannelManager : ChannelStatus, IDisposable
	{
		private const byte Hello = 1;
		private const byte HelloAck = 2;
		private const byte Data = 3;
		private const byte Bye = 4;
		private const int HelloTimeout = 2000;

		private AgileIPE serverIPE;
		private ClientSocket tunnel;
		private P2PSessionMessageTypeRoom messageTypeRoom;
		private bool force;
		private IAgileLogger logger;
		private string account;
		private string publicIP;
		private Socket socket;
		private SafeDictionary<string, DeviceRequest> channels = new SafeDictionary<string, DeviceRequest>();
		private SafeDictionary<string, ManualResetEventSlim> pendingHellos = new SafeDictionary<string, ManualResetEventSlim>();
		private CbGeneric ready;

		public event CbGeneric<DeviceRequest> P2PChannelOpened;

		public event CbGeneric<DeviceRequest> P2PChannelClosed;

		public P2PChannelManager(AgileIPE serverIPE, ClientSocket tunnel, P2PSessionMessageTypeRoom room, bool force, IAgileLogger logger)
		{
			this.serverIPE = serverIPE;
			this.tunnel = tunnel;
			this.messageTypeRoom = room;
			this.force = force;
			this.logger = logger ?? new EmptyAgileLogger();
		}

		public void AddReadyHandler(CbGeneric handler)
		{
			this.ready += handler;
		}

		/// <summary>
		/// Opens the UDP socket; publicIP is this user's public address as the server sees it.
		/// </summary>
		public void Start(string account, string publicIP, IMessageRouter serverClient)
		{
			this.account = account;
			this.publicIP = publicIP;
			this.OpenSocket();
		}

		private void OpenSocket()
		{
			Socket udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			udp.Bind(new IPEndPoint(IPAddress.Any, 0));
			this.socket = udp;
			new Thread(() => this.ReceiveLoop(udp)) { IsBackground = true }.Start();
		}

		/// <summary>
		/// The local port of the UDP socket (0 when closed).
		/// </summary>
		public int GetSocketPort()
		{
			Socket udp = this.socket;
			return udp == null ? 0 : ((IPEndPoint)udp.LocalEndPoint).Port;
		}

		/// <summary>
		/// The port peers reach the socket on: with no address translation learnt, the local one.
		/// </summary>
		public int GetLocalPort()
		{
			return this.GetSocketPort();
		}

		/// <summary>
		/// After the server connection is rebuilt: a new socket, and the ready handlers publish its ports.
		/// </summary>
		public void RetryHandshake()
		{
			this.Reset();
			this.OpenSocket();
			if (this.ready != null)
			{
				this.ready();
			}
		}

		/// <summary>
		/// Closes the socket and drops every channel without raising P2PChannelClosed.
		/// </summary>
		public void Reset()
		{
			Socket udp = this.socket;
			this.socket = null;
			if (udp != null)
			{
				udp.Close();
			}
			this.channels.Clear();
		}

		public void ConnectToUserInBackground(UserAddressInfo info)
		{
			Task.Run(() => this.ConnectToUser(info));
		}

		/// <summary>
		/// Sends a hello to the user's UDP address and waits for the answer; does nothing when a channel is
		/// already open or the user registered no UDP port.
		/// </summary>
		public void ConnectToUser(UserAddressInfo info)
		{
			if (info == null || info.P2PAddress == null || this.socket == null || this.channels.Contains(info.UserID))
			{
				return;
			}
			P2PAddress address = info.P2PAddress;
			bool sameLan = address.PublicIP == this.publicIP;
			IPEndPoint target = sameLan
				? new IPEndPoint(IPAddress.Parse(address.PrivateIP), address.PrivateUdpPort)
				: new IPEndPoint(IPAddress.Parse(address.PublicIP), address.PublicUdpPort);
			if (target.Port == 0)
			{
				return;
			}
			ManualResetEventSlim answered = new ManualResetEventSlim(false);
			this.pendingHellos.Add(info.UserID, answered);
			try
			{
				if (this.SendTo(this.Frame(Hello), target))
				{
					answered.Wait(HelloTimeout);
				}
			}
			finally
			{
				this.pendingHellos.Remove(info.UserID);
				answered.Dispose();
			}
		}

		public bool IsP2PChannelExist(string account)
		{
			return this.channels.Contains(account);
		}

		public DeviceRequest GetChannel(string account)
		{
			return this.channels.Get(account);
		}

		public Dictionary<string, DeviceRequest> GetAllChannels()
		{
			Dictionary<string, DeviceRequest> all = new Dictionary<string, DeviceRequest>();
			foreach (string key in this.channels.GetKeyList())
			{
				DeviceRequest channel = this.channels.Get(key);
				if (channel != null)
				{
					all[key] = channel;
				}
			}
			return all;
		}

		/// <summary>
		/// Null when no channel to the user is open; otherwise whether the socket is still open.
		/// </summary>
		public bool? CheckChannelConnected(string account)
		{
			if (!this.channels.Contains(account))
			{
				return null;
			}
			return this.socket != null;
		}

		/// <summary>
		/// False when no channel to the user is open or the datagram could not go out.
		/// </summary>
		public bool SendMessage(string account, Message message, bool needConfirm, ActionTypeOnChannelIsBusy action)
		{
			DeviceRequest channel = this.channels.Get(account);
			if (channel == null)
			{
				return false;
			}
			byte[] bytes = message.ToBytes();
			byte[] datagram = new byte[bytes.Length + 1];
			datagram[0] = Data;
			Buffer.BlockCopy(bytes, 0, datagram, 1, bytes.Length);
			if (!this.SendTo(datagram, channel.GetEndpoint().IPEndPoint))
			{
				return false;
			}
			channel.MessageSent();
			return true;
		}

		/// <summary>
		/// Tells the user the channel is closed and drops it.
		/// </summary>
		public void DisconnectUser(string account)
		{
			DeviceRequest channel = this.channels.Get(account);
			if (channel == null)
			{
				return;
			}
			this.SendTo(this.Frame(Bye), channel.GetEndpoint().IPEndPoint);
			this.RemoveChannel(account);
		}

		public ChannelStatus GetUdpSessionService()
		{
			return this;
		}

		// The server's UDP negotiation notices: this engine learns nothing from them beyond the log.
		public void RaiseChannelReady(string userID, IdListPacket vacancy)
		{
			this.logger.LogWithTime(string.Format("P2P UDP vacancy feedback from {0}.", userID));
		}

		public void RaiseTextReceived(IPEndPoint endPoint, string userID)
		{
			this.logger.LogWithTime(string.Format("P2P UDP SynAck from {0} at {1}.", userID, endPoint));
		}

		public void RaiseEndPointBound(string userID, IPEndPoint endPoint)
		{
			this.logger.LogWithTime(string.Format("P2P UDP exit from {0} at {1}.", userID, endPoint));
		}

		public void RaisePortChanged(string userID, ushort pmtu)
		{
			this.logger.LogWithTime(string.Format("P2P UDP PMTU {0} from {1}.", pmtu, userID));
		}

		public void Dispose()
		{
			this.Reset();
		}

		private byte[] Frame(byte kind)
		{
			byte[] id = System.Text.Encoding.UTF8.GetBytes(this.account ?? "");
			byte[] datagram = new byte[id.Length + 1];
			datagram[0] = kind;
			Buffer.BlockCopy(id, 0, datagram, 1, id.Length);
			return datagram;
		}

		private bool SendTo(byte[] datagram, IPEndPoint endPoint)
		{
			Socket udp = this.socket;
			if (udp == null)
			{
				return false;
			}
			try
			{
				udp.SendTo(datagram, endPoint);
				return true;
			}
			catch (SocketException ex)
			{
				this.logger.Log(ex, "P2PChannelService.SendTo", ErrorLevel.Standard);
				return false;
			}
		}

		private void AddChannel(string userID, IPEndPoint endPoint, bool isInitiator)
		{
			if (this.channels.Contains(userID))
			{
				return;
			}
			DeviceRequest channel = new DeviceRequest(userID, ChannelState.Udp, new AgileIPE(endPoint), DateTime.Now, true, isInitiator);
			channel.SetIsActive(true);
			this.channels.Add(userID, channel);
			if (this.P2PChannelOpened != null)
			{
				this.P2PChannelOpened(channel);
			}
		}

		private void RemoveChannel(string userID)
		{
			DeviceRequest channel = this.channels.Get(userID);
			if (channel == null)
			{
				return;
			}
			this.channels.Remove(userID);
			if (this.P2PChannelClosed != null)
			{
				this.P2PChannelClosed(channel);
			}
		}

		private void ReceiveLoop(Socket udp)
		{
			byte[] buffer = new byte[65536];
			while (this.socket == udp)
			{
				EndPoint from = new IPEndPoint(IPAddress.Any, 0);
				int count;
				try
				{
					count = udp.ReceiveFrom(buffer, ref from);
				}
				catch (SocketException)
				{
					continue;
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				if (count < 1)
				{
					continue;
				}
				try
				{
					this.OnDatagram(buffer, count, (IPEndPoint)from);
				}
				catch (Exception ex)
				{
					this.logger.Log(ex, "P2PChannelService.ReceiveLoop", ErrorLevel.Standard);
				}
			}
		}

		private void OnDatagram(byte[] buffer, int count, IPEndPoint from)
		{
			byte kind = buffer[0];
			if (kind == Data)
			{
				ByteReader reader = this.tunnel.GetCompressor() as ByteReader;
				if (reader == null)
				{
					return;
				}
				// Read as the client's TCP reader reads a frame: the fixed-size header, then its body.
				BeaconMessageType header = reader.ParsePacket(buffer, 1);
				if (header == null)
				{
					return;
				}
				byte[] body = null;
				if (header.GetBodyLength() > 0)
				{
					body = new byte[header.GetBodyLength()];
					Buffer.BlockCopy(buffer, 1 + reader.GetFixedSize(), body, 0, body.Length);
				}
				this.tunnel.DispatchMessage(new MessageBuffer(header, body, 0, from));
				return;
			}
			string userID = System.Text.Encoding.UTF8.GetString(buffer, 1, count - 1);
			if (kind == Hello)
			{
				this.SendTo(this.Frame(HelloAck), from);
				this.AddChannel(userID, from, false);
			}
			else if (kind == HelloAck)
			{
				this.AddChannel(userID, from, true);
				ManualResetEventSlim waiting = this.pendingHellos.Get(userID);
				if (waiting != null)
				{
					waiting.Set();
				}
			}
			else if (kind == Bye)
			{
				this.RemoveChannel(userID);
			}
		}
	}
}
