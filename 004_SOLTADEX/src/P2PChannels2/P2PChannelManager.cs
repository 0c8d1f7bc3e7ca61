/*
 * Combines two channel managers behind one connection interface: one built on the client socket's
 * server connection, and one on a UDP-based peer network. The collaborators are handed in through
 * the setter methods and must be in place before Initialize. Initialize starts both managers,
 * routes their open and close events into shared handlers, and publishes this client's address
 * through the address provider. ConnectToPeer screens out needless attempts and hands the rest to
 * a background task, which tries each transport the mode allows and reports the peer as
 * unreachable when no channel comes up. Lookups, sends and state queries ask the server-side
 * manager first and fall back to the peer-network manager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Plus.Application.P2PSession;
using b99ITbR6PwwhSCaOgZR;
using ccHL0DP0Zq9wNfkXhwM;
using ESBasic;
using ESBasic.Collections;
using ESBasic.Helpers;
using ESBasic.Loggers;
using lDuyR67nsDlbGkdjV0V;
using Localization;
using Messaging;
using XIjtpiPYPOVh6qwmUmr;
#nullable disable warnings

namespace P2PChannels2
{
	internal class P2PChannelManager : mHMKGVPI6q96wgYvkRI.IConnectionManager, ToD1wxCI3k9GYM4wj0h.IChannelEventHost, IDisposable
	{
		/// <summary>
		/// Carries the target user and the owning manager into the background task started by
		/// ConnectToPeer, which runs ConnectToPeerCore through RunConnectionCheck.
		/// </summary>
		private sealed class ConnectContext
		{
			public string peerAddress;

			public P2PChannelManager owner;

			internal void RunConnectionCheck()
			{
				owner.ConnectToPeerCore(peerAddress);
			}
		}

		private EventSafeTrigger eventSafeTrigger;

		private string currentUserID;

		private IPEndPoint publicEndPoint;

		/// <summary>
		/// Holds the users with a connection attempt in progress. ConnectToPeer adds a user under a
		/// lock and ConnectToPeerCore removes it when its attempt ends.
		/// </summary>
		private SortedArray<string> connectingUserIDs;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CbGeneric allP2PChannelClosed;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CbGeneric<MessageSender> p2pChannelOpened;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CbGeneric<MessageSender> p2pChannelClosed;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CbGeneric<string> peerUnreachable;

		private App.PeerNetwork.P2PChannelManager p2pChannelManager;

		private P2PChannelManagement.P2PChannelManager serverChannelManager;

		private PeerAddressProvider peerAddressProvider;

		private ClientSocket clientSocket;

		private P2PSessionMessageTypeRoom messageTypeRoom;

		private IAgileLogger logger;

		private P2PMode p2pMode;

		private AgileIPE serverIPE;

		/// <summary>
		/// Subscribing uses a compare-exchange loop. A combined delegate is built from the current
		/// value and stored only if the field still holds that value. Otherwise the loop retries
		/// with the newer value, so concurrent subscribers are not lost. The other events use the
		/// same pattern.
		/// </summary>
		public event CbGeneric AllP2PChannelClosed
		{
			add
			{
				CbGeneric cbGeneric = allP2PChannelClosed;
				while (true)
				{
					CbGeneric value2 = (CbGeneric)Delegate.Combine(cbGeneric, value);
					CbGeneric cbGeneric2 = Interlocked.CompareExchange(ref allP2PChannelClosed, value2, cbGeneric);
					if (cbGeneric2 == cbGeneric)
					{
						break;
					}
					cbGeneric = cbGeneric2;
				}
			}
			remove
			{
				CbGeneric cbGeneric = allP2PChannelClosed;
				while (true)
				{
					CbGeneric value2 = (CbGeneric)Delegate.Remove(cbGeneric, value);
					CbGeneric cbGeneric2 = Interlocked.CompareExchange(ref allP2PChannelClosed, value2, cbGeneric);
					if (cbGeneric2 == cbGeneric)
					{
						break;
					}
					cbGeneric = cbGeneric2;
				}
			}
		}

		public event CbGeneric<MessageSender> P2PChannelOpened
		{
			add
			{
				CbGeneric<MessageSender> cbGeneric = p2pChannelOpened;
				while (true)
				{
					CbGeneric<MessageSender> value2 = (CbGeneric<MessageSender>)Delegate.Combine(cbGeneric, value);
					CbGeneric<MessageSender> cbGeneric2 = Interlocked.CompareExchange(ref p2pChannelOpened, value2, cbGeneric);
					if (cbGeneric2 == cbGeneric)
					{
						break;
					}
					cbGeneric = cbGeneric2;
				}
			}
			remove
			{
				CbGeneric<MessageSender> cbGeneric = p2pChannelOpened;
				while (true)
				{
					CbGeneric<MessageSender> value2 = (CbGeneric<MessageSender>)Delegate.Remove(cbGeneric, value);
					CbGeneric<MessageSender> cbGeneric2 = Interlocked.CompareExchange(ref p2pChannelOpened, value2, cbGeneric);
					if (cbGeneric2 == cbGeneric)
					{
						break;
					}
					cbGeneric = cbGeneric2;
				}
			}
		}

		public event CbGeneric<MessageSender> P2PChannelClosed
		{
			add
			{
				CbGeneric<MessageSender> cbGeneric = p2pChannelClosed;
				while (true)
				{
					CbGeneric<MessageSender> value2 = (CbGeneric<MessageSender>)Delegate.Combine(cbGeneric, value);
					CbGeneric<MessageSender> cbGeneric2 = Interlocked.CompareExchange(ref p2pChannelClosed, value2, cbGeneric);
					if (cbGeneric2 == cbGeneric)
					{
						break;
					}
					cbGeneric = cbGeneric2;
				}
			}
			remove
			{
				CbGeneric<MessageSender> cbGeneric = p2pChannelClosed;
				while (true)
				{
					CbGeneric<MessageSender> value2 = (CbGeneric<MessageSender>)Delegate.Remove(cbGeneric, value);
					CbGeneric<MessageSender> cbGeneric2 = Interlocked.CompareExchange(ref p2pChannelClosed, value2, cbGeneric);
					if (cbGeneric2 == cbGeneric)
					{
						break;
					}
					cbGeneric = cbGeneric2;
				}
			}
		}

		/// <summary>
		/// Uses the same lock-free pattern as the events. The handler receives the user ID once
		/// ConnectToPeerCore gives up on that user.
		/// </summary>
		public void AddPeerUnreachableHandler(CbGeneric<string> handler)
		{
			CbGeneric<string> cbGeneric = peerUnreachable;
			while (true)
			{
				CbGeneric<string> value = (CbGeneric<string>)Delegate.Combine(cbGeneric, handler);
				CbGeneric<string> cbGeneric2 = Interlocked.CompareExchange(ref peerUnreachable, value, cbGeneric);
				if (cbGeneric2 == cbGeneric)
				{
					break;
				}
				cbGeneric = cbGeneric2;
			}
		}

		public void RemovePeerUnreachableHandler(CbGeneric<string> handler)
		{
			CbGeneric<string> cbGeneric = peerUnreachable;
			while (true)
			{
				CbGeneric<string> value = (CbGeneric<string>)Delegate.Remove(cbGeneric, handler);
				CbGeneric<string> cbGeneric2 = Interlocked.CompareExchange(ref peerUnreachable, value, cbGeneric);
				if (cbGeneric2 == cbGeneric)
				{
					break;
				}
				cbGeneric = cbGeneric2;
			}
		}

		internal App.PeerNetwork.P2PChannelManager GetP2PChannels()
		{
			return p2pChannelManager;
		}

		internal P2PChannelManagement.P2PChannelManager GetServerChannels()
		{
			return serverChannelManager;
		}

		internal void SetUserAddressService(PeerAddressProvider provider)
		{
			peerAddressProvider = provider;
		}

		public void SetClientSocket(ClientSocket socket)
		{
			clientSocket = socket;
		}

		public void SetRoomType(P2PSessionMessageTypeRoom room)
		{
			messageTypeRoom = room;
		}

		public void SetLogger(IAgileLogger agileLogger)
		{
			// A null logger is replaced with an empty logger, so later Log calls in this class
			// need no null check.
			logger = agileLogger ?? new EmptyAgileLogger();
		}

		public P2PMode GetConnectionMode()
		{
			return p2pMode;
		}

		public void SetConnectionMode(P2PMode mode)
		{
			p2pMode = mode;
		}

		public void SetServerIPE(AgileIPE ipe)
		{
			serverIPE = ipe;
		}

		/// <summary>
		/// Must run after SetClientSocket, SetRoomType, SetLogger, SetServerIPE and
		/// SetUserAddressService, since every one of those fields is read here. Both managers feed
		/// the same handlers, so subscribers see one stream of open and close events whichever
		/// transport is used.
		/// </summary>
		public void Initialize(string userID, bool option)
		{
			currentUserID = userID;
			clientSocket.ConnectionInterrupted += OnConnectionInterrupted;
			clientSocket.ConnectionRebuildSucceed += OnConnectionRebuildSucceed;
			serverChannelManager = new P2PChannelManagement.P2PChannelManager(clientSocket, messageTypeRoom, logger);
			serverChannelManager.P2PChannelClosed += OnP2PChannelClosed;
			serverChannelManager.P2PChannelOpened += OnP2PChannelOpened;
			p2pChannelManager = new App.PeerNetwork.P2PChannelManager(serverIPE, clientSocket, messageTypeRoom, option, logger);
			p2pChannelManager.P2PChannelClosed += OnP2PChannelClosed;
			p2pChannelManager.P2PChannelOpened += OnP2PChannelOpened;
			p2pChannelManager.AddReadyHandler(OnP2PChannelsReady);
			// The public endpoint comes from the address provider, and its address is passed to
			// both managers. The registered P2PAddress needs the local and service ports of the
			// peer-network manager, so registration happens only after Start.
			publicEndPoint = peerAddressProvider.GetPublicEndPoint();
			serverChannelManager.Initialize(currentUserID, clientSocket.Port, publicEndPoint.Address.ToString());
			p2pChannelManager.Start(currentUserID, publicEndPoint.Address.ToString(), peerAddressProvider);
			peerAddressProvider.RegisterP2PAddress(new P2PAddress(publicEndPoint.Address.ToString(), clientSocket.GetLocalIP(), clientSocket.Port, publicEndPoint.Port, p2pChannelManager.GetLocalPort(), p2pChannelManager.GetServicePort()));
		}

		/// <summary>
		/// Repeats the registration made at the end of Initialize once the peer-network manager
		/// reports it is ready, with the endpoint and port values read at this point.
		/// </summary>
		private void OnP2PChannelsReady()
		{
			peerAddressProvider.RegisterP2PAddress(new P2PAddress(publicEndPoint.Address.ToString(), clientSocket.GetLocalIP(), clientSocket.Port, publicEndPoint.Port, p2pChannelManager.GetLocalPort(), p2pChannelManager.GetServicePort()));
		}

		private void OnP2PChannelOpened(MessageSender sender)
		{
			// The handler is passed to eventSafeTrigger's ActionAsyn rather than invoked directly,
			// together with a name string read from embedded resources.
			eventSafeTrigger.ActionAsyn(ResourceCipher.ReadEmbeddedString(28836), p2pChannelOpened, sender);
		}

		private void OnP2PChannelClosed(MessageSender sender)
		{
			eventSafeTrigger.ActionAsyn(ResourceCipher.ReadEmbeddedString(28872), p2pChannelClosed, sender);
		}

		/// <summary>
		/// Does nothing unless the socket reports a logged-on session. Otherwise it fetches a fresh
		/// public endpoint, restarts the server-side channels and reopens the UDP socket.
		/// Registration comes last, so the address it sends carries the ports read after the
		/// reopen.
		/// </summary>
		private void OnConnectionRebuildSucceed()
		{
			if (!clientSocket.IsLoggedOn())
			{
				return;
			}
			IPEndPoint iPEndPoint = peerAddressProvider.GetPublicEndPoint();
			publicEndPoint = iPEndPoint;
			serverChannelManager.StartChannels();
			p2pChannelManager.ReopenUdpSocket();
			peerAddressProvider.RegisterP2PAddress(new P2PAddress(iPEndPoint.Address.ToString(), clientSocket.GetLocalIP(), clientSocket.Port, iPEndPoint.Port, p2pChannelManager.GetLocalPort(), p2pChannelManager.GetServicePort()));
		}

		/// <summary>
		/// Both managers are cleared before AllP2PChannelClosed is raised.
		/// </summary>
		private void OnConnectionInterrupted()
		{
			serverChannelManager.CloseAllChannels();
			p2pChannelManager.Reset();
			eventSafeTrigger.ActionAsyn(ResourceCipher.ReadEmbeddedString(28908), allP2PChannelClosed);
		}

		/// <summary>
		/// Returns without starting work when P2P is disabled, when the client socket is not
		/// connected, or when either manager already holds a channel for the user. The
		/// ConnectContext is built before these checks but used only when all of them pass.
		/// </summary>
		public void ConnectToPeer(string userID)
		{
			ConnectContext connectContext = new ConnectContext();
			connectContext.owner = this;
			connectContext.peerAddress = userID;
			if (p2pMode == P2PMode.Disabled)
			{
				return;
			}
			if (!clientSocket.Connected)
			{
				return;
			}
			if (serverChannelManager.IsP2PChannelExist(connectContext.peerAddress) || p2pChannelManager.IsP2PChannelExist(connectContext.peerAddress))
			{
				return;
			}
			// Skips a user whose attempt is still running; the check and the Add are made together
			// under a lock, so two near-simultaneous calls cannot both get through.
			lock (connectingUserIDs)
			{
				if (connectingUserIDs.Contains(connectContext.peerAddress))
				{
					return;
				}
				connectingUserIDs.Add(connectContext.peerAddress);
			}
			// The attempt runs on the thread pool because ConnectToPeerCore sleeps while polling
			// and waiting, for several seconds at a time.
			Task.Run(connectContext.RunConnectionCheck);
		}

		/// <summary>
		/// Runs one connection attempt in stages. It fetches the peer's address, waits for that
		/// address to become usable, tries each allowed transport, and raises peerUnreachable when
		/// no channel results, including after an exception.
		/// </summary>
		private void ConnectToPeerCore(string userID)
		{
			try
			{
				UserAddressInfo userAddressInfo = peerAddressProvider.GetUserAddress(userID);
				if (userAddressInfo == null)
				{
					// A null address ends the attempt without raising peerUnreachable. The finally
					// block still clears the user's in-progress entry.
					return;
				}
				// Polling happens only when the peer has no P2P address or reports a public IP
				// different from ours, so a peer behind the same public IP skips it. The address
				// is re-read every 500 ms up to 10 times, about 5 seconds at most. Polling stops
				// early once a P2PAddress with a nonzero PublicUdpPort appears.
				if (userAddressInfo.P2PAddress == null || userAddressInfo.P2PAddress.PublicIP != publicEndPoint.Address.ToString())
				{
					int num = 0;
					while ((userAddressInfo.P2PAddress == null || userAddressInfo.P2PAddress.PublicUdpPort == 0) && num < 10)
					{
						Thread.Sleep(500);
						userAddressInfo = peerAddressProvider.GetUserAddress(userID);
						num++;
					}
				}
				if (userAddressInfo.P2PAddress != null)
				{
					// PlusSessionOnly skips the UDP peer-network path. Otherwise the peer is
					// connected directly first. If no channel appears, the peer is asked to
					// connect back, and after 2 seconds one more direct attempt is made.
					if (p2pMode != P2PMode.PlusSessionOnly)
					{
						p2pChannelManager.ConnectToUser(userAddressInfo);
						if (!p2pChannelManager.IsP2PChannelExist(userID))
						{
							peerAddressProvider.RequestPeerUdpConnect(userID);
							Thread.Sleep(2000);
							if (!p2pChannelManager.IsP2PChannelExist(userID))
							{
								p2pChannelManager.ConnectToUser(userAddressInfo);
							}
						}
					}
					// PlusSessionAndP2PClientOnly skips the server-socket path. Other modes run
					// both paths in order, UDP first. This path follows the same pattern: a direct
					// attempt, a request for the peer to connect back over TCP, a 3-second wait,
					// and one more attempt.
					if (p2pMode != P2PMode.PlusSessionAndP2PClientOnly)
					{
						serverChannelManager.ProcessUserAddress(userAddressInfo);
						if (!serverChannelManager.IsP2PChannelExist(userID))
						{
							peerAddressProvider.RequestPeerTcpConnect(userID);
							Thread.Sleep(3000);
							if (!serverChannelManager.IsP2PChannelExist(userID))
							{
								serverChannelManager.ProcessUserAddress(userAddressInfo);
							}
						}
					}
				}
				// Reachability is judged across both managers, so a channel on either transport
				// counts as success.
				if (!IsP2PChannelExist(userID) && peerUnreachable != null)
				{
					peerUnreachable(userID);
				}
			}
			catch (Exception ex)
			{
				logger.Log(ex, string.Format(ResourceCipher.ReadEmbeddedString(28950), userID), ErrorLevel.Standard);
				if (!IsP2PChannelExist(userID) && peerUnreachable != null)
				{
					peerUnreachable(userID);
				}
			}
			finally
			{
				// Removing the user lets a later ConnectToPeer start a new attempt. The finally
				// block runs on every exit path, including the early return.
				connectingUserIDs.Remove(userID);
			}
		}

		/// <summary>
		/// The server-side manager is asked first, and the peer-network manager only when that one
		/// reports no channel.
		/// </summary>
		public bool IsP2PChannelExist(string userID)
		{
			if (!serverChannelManager.IsP2PChannelExist(userID))
			{
				return p2pChannelManager.IsP2PChannelExist(userID);
			}
			return true;
		}

		/// <summary>
		/// The message goes to the server-side manager first. The peer-network manager is tried
		/// only when that send returns false, and the result is true if either send returned true.
		/// </summary>
		public bool SendMessage(string userID, Message message, bool allowDiscard, ActionTypeOnChannelIsBusy actionType)
		{
			bool flag = serverChannelManager.SendMessage(userID, message, allowDiscard, actionType);
			if (!flag)
			{
				flag = p2pChannelManager.SendMessage(userID, message, allowDiscard, actionType);
			}
			return flag;
		}

		/// <summary>
		/// Starts from the server-side dictionary and adds peer-network channels only for users not
		/// already present. For a user with both channels, the server-side sender is the one
		/// returned.
		/// </summary>
		public Dictionary<string, MessageSender> GetAllChannels()
		{
			Dictionary<string, MessageSender> dictionary = serverChannelManager.GetAllChannels();
			foreach (KeyValuePair<string, MessageSender> item in p2pChannelManager.GetAllChannels())
			{
				if (!dictionary.ContainsKey(item.Key))
				{
					dictionary.Add(item.Key, item.Value);
				}
			}
			return dictionary;
		}

		/// <summary>
		/// Returns null when neither manager has a channel for the user.
		/// </summary>
		public MessageSender GetChannel(string userID)
		{
			MessageSender messageSender = serverChannelManager.GetChannel(userID);
			if (messageSender == null)
			{
				messageSender = p2pChannelManager.GetChannel(userID);
			}
			return messageSender;
		}

		/// <summary>
		/// Both managers are told to close, whichever of them holds a channel for the user.
		/// </summary>
		public void ReleaseChannel(string userID)
		{
			serverChannelManager.CloseChannel(userID);
			p2pChannelManager.CloseChannel(userID);
		}

		/// <summary>
		/// Returns the server-side status when it has a value, otherwise the peer-network liveness.
		/// It returns null when neither manager knows the user.
		/// </summary>
		public bool? GetChannelState(string userID)
		{
			bool? flag = serverChannelManager.GetChannelStatus(userID);
			if (flag.HasValue)
			{
				return new bool?(flag.Value);
			}
			flag = p2pChannelManager.IsChannelAlive(userID);
			if (flag.HasValue)
			{
				return new bool?(flag.Value);
			}
			return null;
		}

		/// <summary>
		/// Statistics come only from the peer-network manager; server-side channels are not
		/// counted.
		/// </summary>
		public ChannelStatistics GetChannelStatistics()
		{
			return p2pChannelManager.GetNetworkSession();
		}

		/// <summary>
		/// Disposes the peer-network manager before the server-side one.
		/// </summary>
		public void Dispose()
		{
			p2pChannelManager.Dispose();
			serverChannelManager.Dispose();
		}
	}
}
