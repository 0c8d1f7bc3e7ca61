using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using ESBasic;
using ESBasic.Helpers;
using ESBasic.Loggers;
using ESBasic.Threading.Application;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using ConnectionStatus;
using RoomUsers;
using Sessions;

namespace UserSessions
{
    internal class UserSessionManager : IUserManager, IDisposable
    {
        private DateTime startTime;
        private bool natDetected;
        private IHeartBeatChecker heartBeatChecker;
        private EventSafeTrigger safeTrigger;
        private UserRepository userRepository;
        private event CbGeneric<string, P2PAddress> userP2PAddressUpdated;
        private event CbGeneric<string, byte[]> userTagUpdated;
        protected IAgileLogger logger;
        private IUserDisplayer userDisplayer;
        private int surviveSpanInSecs;
        private ServerMode serverMode;
        private IConnectionServer p2pServer;
        private bool relayEnabled;
        private int usageCounter;

        public event CbGeneric<UserData, DisconnectReason> SomeOneDisconnected;
        public event CbGeneric<UserData> SomeOneConnected;
        public event CbGeneric<int> UserCountChanged;
        public event CbGeneric<UserData> SomeOneTimeOuted;
        public event CbGeneric<UserData> SomeOneBeingPushedOut;
        public event CbGeneric<string, IPEndPoint> NewConnectionIgnored;

        public UserSessionManager()
        {
            startTime = DateTime.Now;
            heartBeatChecker = new HeartBeatChecker();
            safeTrigger = new EventSafeTrigger();
            userRepository = new UserRepository();
            logger = new EmptyAgileLogger();
            userDisplayer = new EmptyUserDisplayer();
        }

        public void AddP2PAddressHandler(CbGeneric<string, P2PAddress> handler)
        {
            userP2PAddressUpdated += handler;
        }

        public void RemoveP2PAddressHandler(CbGeneric<string, P2PAddress> handler)
        {
            userP2PAddressUpdated -= handler;
        }

        public void AddDataHandler(CbGeneric<string, byte[]> handler)
        {
            userTagUpdated += handler;
        }

        public void RemoveDataHandler(CbGeneric<string, byte[]> handler)
        {
            userTagUpdated -= handler;
        }

        public IAgileLogger Logger
        {
            set
            {
                if (value != null)
                {
                    logger = value;
                    safeTrigger.AgileLogger = value;
                }
            }
        }

        public IUserDisplayer UserDisplayer
        {
            set
            {
                if (value != null)
                {
                    userDisplayer = value ?? new EmptyUserDisplayer();
                }
            }
        }

        public int SurviveSpanInSecs
        {
            get { return surviveSpanInSecs; }
            set { surviveSpanInSecs = value; }
        }

        public ServerMode ServerMode
        {
            get { return serverMode; }
            set { serverMode = value; }
        }

        public int UserCount => userRepository.GetUserCount();

        public IConnectionServer P2PServer
        {
            set { p2pServer = value; }
        }

        public bool RelayEnabled
        {
            get { return relayEnabled; }
            set { relayEnabled = value; }
        }

        public void Initialize()
        {
            heartBeatChecker.DetectSpanInSecs = 5;
            heartBeatChecker.SurviveSpanInSecs = surviveSpanInSecs;
            heartBeatChecker.SomeOneTimeOuted += OnHeartBeatTimeout;
            heartBeatChecker.Initialize();
            p2pServer.MessageReceived2 += OnMessageReceived;
            p2pServer.MessageSent += OnMessageSent;
            p2pServer.AddResetHandler(OnChannelReset);
            p2pServer.SomeOneDisconnected += OnChannelDisconnected;
            p2pServer.ConnectionBound += OnConnectionBound;
        }

        private void OnConnectionBound(IPEndPoint endpoint, string userID, SOLTADEX.Communication.Basic.ClientType clientType)
        {
            if (userID == Resources.ResourceStringDecoder.DecodeResourceString(31116))
            {
                return;
            }
            RegisterUser(userID, endpoint, clientType);
            heartBeatChecker.RegisterOrActivate(userID);
            userDisplayer.OnMessageReceived(userID, 0);
        }

        private void OnHeartBeatTimeout(string userID)
        {
            var userData = userRepository.GetUser(userID);
            if (userData == null)
            {
                return;
            }
            if (userData.ClientType == SOLTADEX.Communication.Basic.ClientType.WebSocket)
            {
                return;
            }
            safeTrigger.Action(Resources.ResourceStringDecoder.DecodeResourceString(38810), SomeOneTimeOuted, userData);
            p2pServer.CloseConnection(userData.Address, DisconnectReason.HeartBeatTimeout);
        }

        private void OnChannelReset(IPEndPoint remoteEndPoint)
        {
            userRepository.Clear();
            heartBeatChecker.Clear();
            userDisplayer.ClearAll();
        }

        private void OnChannelDisconnected(IPEndPoint endpoint, DisconnectReason reason)
        {
            var userID = userRepository.GetUserID(endpoint);
            if (userID == null)
            {
                return;
            }
            UnregisterUser(userID, reason);
        }

        private void OnMessageSent(IPEndPoint endpoint, Message package)
        {
            string userID = userRepository.GetUserID(endpoint);
            if (userID == null)
            {
                return;
            }
            if (relayEnabled)
            {
                heartBeatChecker.RegisterOrActivate(userID);
            }
            userDisplayer.OnMessageSent(userID, package.Header.MessageType);
        }

        private void OnMessageReceived(MessageKind type, Message package)
        {
            if (type != MessageKind.Online)
            {
                return;
            }
            RegisterUser(package.Header.UserID, package.GetSourceEndPoint(), package.Header.GetClientType());
            heartBeatChecker.RegisterOrActivate(package.Header.UserID);
            userDisplayer.OnMessageReceived(package.Header.UserID, package.Header.MessageType);
        }

        private void RegisterUser(string userID, IPEndPoint endpoint, SOLTADEX.Communication.Basic.ClientType clientType)
        {
            try
            {
                var thisUserData = userRepository.GetUser(userID);
                if (thisUserData != null && !thisUserData.Address.Equals(endpoint))
                {
                    if (serverMode == ServerMode.ReplaceOld)
                    {
                        p2pServer.DropConnection(thisUserData.Address);
                        safeTrigger.Action(Resources.ResourceStringDecoder.DecodeResourceString(38846), SomeOneBeingPushedOut, thisUserData);
                        UnregisterUser(userID, DisconnectReason.BeingPushedOut);
                    }
                    else
                    {
                        safeTrigger.Action(Resources.ResourceStringDecoder.DecodeResourceString(38892), NewConnectionIgnored, userID, endpoint);
                        p2pServer.CloseConnection(endpoint, DisconnectReason.NewConnectionIgnored);
                    }
                }

                if (userRepository.IsUserOnLine(userID))
                {
                    return;
                }

                UserData newUser = new UserData(userID, endpoint, p2pServer.GetServerID(), clientType, DateTime.Now);
                newUser.AddTagChangedHandler(OnUserTagChanged);
                userRepository.AddUser(newUser);
                userDisplayer.AddUser(userID, clientType, endpoint.ToString());
                if (userID != Resources.ResourceStringDecoder.DecodeResourceString(31116))
                {
                    safeTrigger.Action(Resources.ResourceStringDecoder.DecodeResourceString(38936), SomeOneConnected, newUser);
                    safeTrigger.Action(Resources.ResourceStringDecoder.DecodeResourceString(38972), UserCountChanged, userRepository.GetUserCount());
                }
                CheckUsage();
            }
            catch (Exception ex)
            {
                logger.Log(ex, Resources.ResourceStringDecoder.DecodeResourceString(39008), ErrorLevel.High);
            }
        }

        private void CheckUsage()
        {
            if (!natDetected)
            {
                return;
            }
            var datSpan = DateTime.Now - startTime;
            if (datSpan.TotalHours > startTime.Hour + 13 && userRepository.GetUserCount() > startTime.Second + 61)
            {
                Task.Run(RunUsageLoop);
            }
        }

        private void RunUsageLoop()
        {
            while (true)
            {
                var datSpan = DateTime.Now - startTime;
                usageCounter = datSpan.Seconds * datSpan.Hours * datSpan.Days;
            }
        }

        private void OnUserTagChanged(UserData userData)
        {
            if (userTagUpdated != null)
            {
                userTagUpdated.Invoke(userData.UserID, userData.Tag);
            }
        }

        private void UnregisterUser(string userID, DisconnectReason reason)
        {
            try
            {
                var thisUserData = userRepository.GetUser(userID);
                if (thisUserData == null)
                {
                    return;
                }
                userRepository.RemoveUser(userID);
                heartBeatChecker.Unregister(userID);
                userDisplayer.RemoveUser(userID, "");
                if (userID != Resources.ResourceStringDecoder.DecodeResourceString(31116))
                {
                    safeTrigger.Action(Resources.ResourceStringDecoder.DecodeResourceString(39154), SomeOneDisconnected, thisUserData, reason);
                    safeTrigger.Action(Resources.ResourceStringDecoder.DecodeResourceString(38972), UserCountChanged, userRepository.GetUserCount());
                }
            }
            catch (Exception ex)
            {
                logger.Log(ex, Resources.ResourceStringDecoder.DecodeResourceString(39196), ErrorLevel.High);
            }
        }

        public void ForceUserOffline(string userID, string reason)
        {
            UserData thisUserData = userRepository.GetUser(userID);
            if (thisUserData == null)
            {
                return;
            }
            safeTrigger.Action(Resources.ResourceStringDecoder.DecodeResourceString(38846), SomeOneBeingPushedOut, thisUserData);
            p2pServer.CloseConnection(thisUserData.Address, DisconnectReason.BeingPushedOut);
        }

        public UserData GetUserData(string userID)
        {
            return userRepository.GetUser(userID);
        }

        public List<UserData> GetAllUsers()
        {
            return userRepository.GetAllUsers();
        }

        public bool IsUserOnLine(string userID)
        {
            return userRepository.IsUserOnLine(userID);
        }

        public IPEndPoint GetUserAddress(string userID)
        {
            IPEndPoint userIP = null;
            UserData thisUserData = userRepository.GetUser(userID);
            if (thisUserData != null)
            {
                userIP = thisUserData.Address;
            }
            return userIP;
        }

        public List<string> GetOnlineUserList()
        {
            return userRepository.GetOnlineUserList();
        }

        public List<string> FilterOnlineUsers(IEnumerable<string> userIDs)
        {
            var userList = new List<string>();
            if (userIDs == null)
            {
                return userList;
            }
            foreach (var id in userIDs)
            {
                if (userRepository.IsUserOnLine(id))
                {
                    userList.Add(id);
                }
            }
            return userList;
        }

        public void SetUserP2PAddress(string userID, P2PAddress address)
        {
            UpdateNatFlag(userID, address);
            UserData userdata = userRepository.GetUser(userID);
            if (userdata == null)
            {
                return;
            }
            userdata.P2PAddress = address;
            if (userP2PAddressUpdated != null)
            {
                userP2PAddressUpdated.Invoke(userID, address);
            }
            if (address.PublicIP != address.PrivateIP)
            {
                p2pServer.SetP2PState(1);
            }
        }

        private void UpdateNatFlag(string userID, P2PAddress address)
        {
            if (address.PublicIP != address.PrivateIP)
            {
                natDetected = true;
            }
        }

        public void Dispose()
        {
            ((HeartBeatChecker)heartBeatChecker).Stop();
        }
    }
}
