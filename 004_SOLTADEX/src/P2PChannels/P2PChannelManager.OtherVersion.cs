/*
 * Runs a peer-to-peer node on top of the ClientConnection handed to Connect. Connect must be
 * called first, because every other member uses fields that stay null until it runs. InitialP2P
 * builds an SSL authenticator channel, copies settings from that connection into it, and attaches
 * a UserSessionManager in P2P mode. The manager's connect and disconnect callbacks are re-raised
 * as P2PChannelOpened and P2PChannelClosed. Per-peer calls resolve the user ID to an endpoint
 * through the manager, then act on the channel; an unknown ID is ignored or gives null.
 */
using System.Net;
using System.Security.Authentication;
using ESBasic;
using JJpBNMUabshSZ8OfgT2;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Plus.Application.P2PSession;
using FEJXEHWtkjSy43tKK9D;
using BZNg1SUSG40vBZskUWU;
using UserSessions;
using blmWqxZIPLdbK7lbOWC;
using Channels2;
using Messages;
using SessionState;
using Extensions;
using App.Channels;

namespace P2PChannels
{
    internal class P2PChannelManager : ChannelBase
    {
		private ClientConnection p2pSession;
		private IChannel tcpServer;
		private UserSessionManager p2pServer;
		/// <summary>
		/// Set in Connect: true when p2pSession.S9QGV4WVWsZ() equals the node ID passed in. Opened
		/// events report the negation of this flag.
		/// </summary>
		private bool isCenterLocalP2PNode;
		private P2PSessionMessageTypeRoom msgTypeRoom;

		/// <summary>
		/// Both events start with an empty delegate, so they can be invoked without a null check
		/// even when nobody has subscribed.
		/// </summary>
		public event CbGeneric<string, IPEndPoint, bool> P2PChannelOpened = delegate { };

		public event CbGeneric<string> P2PChannelClosed = delegate { };

		public P2PChannelManager()
        {

        }

		public void Connect(string P2PNodeId, int CenterNodePort, ClientConnection TcpP2PChannel, P2PSessionMessageTypeRoom P2PMessageTypeRoom)
        {
			p2pSession = TcpP2PChannel;
			msgTypeRoom = P2PMessageTypeRoom;
			isCenterLocalP2PNode = p2pSession.S9QGV4WVWsZ() == P2PNodeId;

			// The connection and message-type room must be stored before this call, because
			// InitialP2P reads p2pSession and CanHandleMessage reads msgTypeRoom.
			InitialP2P();
        }

		private void InitialP2P()
        {
			// The channel is created from p2pSession and then receives p2pSession's values one
			// setter at a time. All of this happens before the channel is initialized at the end
			// of this method.
			tcpServer = ChannelFactory.CreateSslAuthenticator(p2pSession.vwxGoiu2iLF(), false, null, SslProtocols.None, false);
			tcpServer.kHWGVXMPqHg(p2pSession.Port);
			tcpServer.SBnGV3ji7ww(null);
			tcpServer.XXjGOA6JOVK(true);
			tcpServer.uXSGOQgAulq(this);
			tcpServer.QhUGVtcjgwu(p2pSession.mTxGVkV8Xep());
			tcpServer.vKKGowvhO9m(p2pSession.nrkGVA5F1K3());
			tcpServer.Y87GVDM3ve5(p2pSession.urqGVpHVq2O());
			tcpServer.yOSGV2H1Zwp(p2pSession.siKGVJ1rXFA());
			tcpServer.fXNG9t6Dep8(p2pSession.z72G9yhHYiT());
			tcpServer.kr9G9AjweWZ(p2pSession.oU9G9aS8OY5());
			tcpServer.s5vGO2U6FFw(p2pSession.LMJGOJF6Ktb());

			// The session manager is given the channel and both handlers before it is initialized,
			// and the channel itself is initialized last.
			p2pServer = new UserSessionManager();
			p2pServer.QPIGuioxa0x(ServerMode.P2P);
			p2pServer.SurviveSpanInSecs = 0;
			p2pServer.P2PServer = tcpServer;
			p2pServer.SomeOneConnected += new CbGeneric<UserData>(__InnerOnNewUserConnected);
			p2pServer.SomeOneDisconnected += new CbGeneric<UserData, ConnectionContext>(__InnerOnUserDisconnected);
			p2pServer.Initialize();
			tcpServer.Initialize();
		}

		private void __InnerOnUserDisconnected(UserData user, ConnectionContext reason)
        {
			P2PChannelClosed(user.UserID);
		}

		private void __InnerOnNewUserConnected(UserData user)
        {
			// The third argument is the inverse of isCenterLocalP2PNode. For example, on the node
			// whose ID matched in Connect, every peer is reported with false.
			P2PChannelOpened(user.UserID, user.Address, !isCenterLocalP2PNode);
        }

		public void Close()
        {
			// Close only disposes the channel, while Terminate first calls GiKGOgaHAbo on it.
			// Neither one touches p2pServer.
			tcpServer.Dispose();
		}

		public void Terminate()
        {
			tcpServer.GiKGOgaHAbo();
			tcpServer.Dispose();
		}

		public void Restart()
        {
			// Builds a new channel and session manager from the stored p2pSession and overwrites
			// both fields.
			InitialP2P();
		}

		public void ClosePeer(string userID)
        {
			// A user the session manager has no address for is skipped silently.
			IPEndPoint endPoint = p2pServer.GetUserAddress(userID);
			if (endPoint == null)
				return;

			tcpServer.BInGOKVg58C(endPoint, default(ConnectionContext));
		}

		/// <summary>
		/// Three outcomes: null when the user has no known address, otherwise the channel's answer
		/// for that endpoint.
		/// </summary>
		public bool? IsPeerChannelOpen(string userID)
        {
			IPEndPoint ipEndPoint = p2pServer.GetUserAddress(userID);
			if (ipEndPoint == null)
				return null;
			return tcpServer.CCSGu6TZMlY(ipEndPoint);
		}

		public bool IsPeerOnline(string userID)
		{
			return p2pServer.IsUserOnLine(userID);
		}

		public void SendToPeer(string userID, Message TransferContext, bool bAtCenterNode, ActionTypeOnChannelIsBusy ActionType)
		{
			IPEndPoint endPoint = p2pServer.GetUserAddress(userID);
			if (endPoint == null)
				return;

			// When sending at the center node, the channel is cast to ChannelSender and
			// fWqGuc4Lt4Z is used. Otherwise cvFGuYSp7Wq is used. Both receive the same endpoint,
			// message and busy action.
			if (bAtCenterNode)
			{
				((ChannelSender)tcpServer).fWqGuc4Lt4Z(endPoint, TransferContext, ActionType);
				return;
			}

			tcpServer.cvFGuYSp7Wq(endPoint, TransferContext, ActionType);
		}

        public bool CanHandleMessage(IPEndPoint oppositeEndPoint, ChannelMessageType frameType, Message transferContext)
        {
			// Only Test frames are filtered. Such a frame is accepted only when its header type
			// equals msgTypeRoom.TcpP2PChannelTest, and the endpoint and header user ID are then
			// passed to u0KGOxgty7K. Every other frame type returns true untouched.
			if (frameType == ChannelMessageType.Test)
            {
				bool bOnLineFrame = transferContext.Header.MessageType == msgTypeRoom.TcpP2PChannelTest;
				if (!bOnLineFrame)
					return false;

				tcpServer.u0KGOxgty7K(oppositeEndPoint, transferContext.Header.UserID);
			}
			return true;
        }
    }
}
