using OpAYoxtjPXtU8Zji3IS;
using lDuyR67nsDlbGkdjV0V;
using ESBasic;
using BDcDs37mRXwbWvtFOuG;
using UserSessions2;
using System.Security.Authentication;
using SOLTADEX.Communication.Plus.Application.P2PSession;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using System.Net;
using SOLTADEX.Communication.Basic;
using lHuXgkCpdWbBllEGfUJ;
using ConnectionStatus;
using IbjnqdCG31Zwv3Oi3O7;
namespace P2PServer
{
    class P2PServerHost : MessageFilter
    {
        private ClientSocket clientSocket;
        private IConnectionServer connectionServer;
        private UserSessionManager userSessionManager;
        private bool isOwnHost;
        private P2PSessionMessageTypeRoom messageTypeRoom;
        public event CbGeneric<string, IPEndPoint, bool> P2PChannelOpened = delegate { };
        public event CbGeneric<string> P2PChannelClosed = delegate { };

        public void Start(string hostID, int port, ClientSocket socket, P2PSessionMessageTypeRoom typeRoom)
        {
            clientSocket = socket;
            isOwnHost = clientSocket.APGBImW8x3Z() == hostID;
            messageTypeRoom = typeRoom;
            InitializeServer();
        }

        private void OnSomeOneDisconnected(SOLTADEX.Communication.Basic.Server.UserManagement.UserData userData, DisconnectReason reason)
        {
            P2PChannelClosed(userData.UserID);
        }

        private void OnSomeOneConnected(SOLTADEX.Communication.Basic.Server.UserManagement.UserData userData)
        {
            P2PChannelOpened(userData.UserID, userData.Address, !isOwnHost);
        }

        public void ReleaseChannel()
        {
            connectionServer.Dispose();
        }

        public void Stop()
        {
            connectionServer.BGlBxfUqSHV();
            connectionServer.Dispose();
        }

        public void Rebuild()
        {
            InitializeServer();
        }

        private void InitializeServer()
        {
            connectionServer = TlsStreamFactory.CreateSecureStream(clientSocket.iCtBsZQFJXZ(), false, null, SslProtocols.None, false);
            connectionServer.IFrBInNbsM4(clientSocket.Port);
            connectionServer.bTUBI0yTKlp(null);
            connectionServer.QliBxDAZrv7(true);
            connectionServer.P4fBx9wJyno(this);
            connectionServer.UwSBIqirQR0(clientSocket.zTxBIepnjar());
            connectionServer.sEuBsvZ4F8s(clientSocket.fCgBIDOUXJP());
            connectionServer.aMlBI2tPdgL(clientSocket.E22BIYTCZGT());
            connectionServer.O2uBIX9Pbnj(clientSocket.hJ3BI7BFoCw());
            connectionServer.NZOBiqNoXvg(clientSocket.MFsBide6R0s());
            connectionServer.xLEBiDCgYes(clientSocket.EBaBituWG9a());
            connectionServer.tghBxXT1S4O(clientSocket.GRDBx76E0we());
            userSessionManager = new UserSessionManager();
            userSessionManager.SetRunMode(GJlIKrCQwdSOslXisMb.ConnectionStatus.Connected);
            userSessionManager.SetSurviveSpanInSecs(0);
            userSessionManager.SetConnectionServer(connectionServer);
            userSessionManager.SomeOneConnected += new CbGeneric<SOLTADEX.Communication.Basic.Server.UserManagement.UserData>(OnSomeOneConnected);
            userSessionManager.SomeOneDisconnected += new CbGeneric<SOLTADEX.Communication.Basic.Server.UserManagement.UserData, DisconnectReason>(OnSomeOneDisconnected);
            userSessionManager.Initialize();
            connectionServer.Initialize();
        }

        public void WaitForUserAddress(string userID)
        {
            IPEndPoint address = userSessionManager.GetUserAddress(userID);
            if (address == null)
            {
                return;
            }
            connectionServer.NyFBx3ODMQw(address, DisconnectReason.Normal);
        }

        public bool? IsChannelOpen(string userID)
        {
            IPEndPoint address = userSessionManager.GetUserAddress(userID);
            if (address == null)
            {
                return null;
            }
            return connectionServer.NiLBSa1Mwsa(address);
        }

        public bool IsUserOnline(string userID)
        {
            return userSessionManager.IsUserOnLine(userID);
        }

        public void RouteMessage(string userID, Message message, bool viaHandler, ActionTypeOnChannelIsBusy action)
        {
            IPEndPoint address = userSessionManager.GetUserAddress(userID);
            if (address == null)
            {
                return;
            }
            if (viaHandler)
            {
                ((IConnectionHandler)connectionServer).F4MBSHYejkV(address, message, action);
                return;
            }
            connectionServer.PRGBSC8iVF2(address, message, action);
        }

        public bool ValidateChannelMessage(IPEndPoint address, MessageKind kind, Message message)
        {
            bool result = true;
            if (kind == MessageKind.Start)
            {
                if (message.Header.MessageType == messageTypeRoom.TcpP2PChannelTest)
                {
                    connectionServer.wS9BxM5sf0G(address, message.Header.UserID);
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }
    }
}
