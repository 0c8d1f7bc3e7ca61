/*
 * Routes traffic between connected application servers and keeps a central registry of which user
 * sits on which server. HandleInformation dispatches one-way packets by an integer type code:
 * codes 0 to 3 forward user messages to the app server that holds the destination, and codes 12,
 * 13 and 103 to 109 update server load, tokens and the user registry. HandleQuery answers request
 * codes 101, 102 and 110 to 117 by serializing values read from the registry or gathered from
 * other servers. Registry changes keep each server's OnlineUserCount in step and notify servers
 * with codes 125, 127 and 128. userManager, appManager and communicationHost are shared by every
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ESBasic;
using SOLTADEX;
using SOLTADEX.Communication.Platform.Platform;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Platform.Core;
using SOLTADEX.Communication.Basic;
using ESBasic.Loggers;
using ESBasic.ObjectManagement.Managers;
using PropertySerialization;

namespace AppServerRouting
{
    internal class ServerMessageRouter : IServerService, IConnectionHost
    {
        protected IAgileLogger logger;
        /// <summary>
        /// Maps a client IP and destination user ID to a server ID for type 3 routing; it also
        /// holds the server tokens that type 13 removes and GetAllServerTokens returns.
        /// </summary>
        private IServerTokenAssigner tokenAssigner ;

        /// <summary>
        /// Keyed by user ID. Each UserData carries the AppServerID of the server the user is on,
        /// and every forwarding branch and presence query reads this map.
        /// </summary>
        private ObjectManager<string, UserData> userManager;
        /// <summary>
        /// Arguments are source, destination and length. For types 0 to 2 the source is empty, the
        /// destination is a user ID and the length is the message length. For type 3 they are
        /// clientIP, the chosen server ID and the whole packet's byte count.
        /// </summary>
        public event CbGeneric<string, string, int> MessageSent;
        /// <summary>
        /// Holds ApplicationServerInfo per server; this class adjusts their OnlineUserCount as
        /// users register, move or leave.
        /// </summary>
        private ServerManager appManager;
        private CommunicationHost communicationHost;

        private void OnServerDisconnected(UserData userData, ConnectionContext context)
        {
            // The connection entry's UserID is used as the server ID, so connections on this host
            // are app servers.
            this.appManager.UnregisterServer(userData.UserID);
        }

        private void OnServerConnected(UserData userData)
        {
            ApplicationServerInfo server = this.appManager.GetServer(userData.UserID);
            // A server that has not registered yet has no entry, so its address is not recorded.
            if (server != null)
            {
                server.IP = userData.Address.Address.ToString();
            }
        }

        private void OnServerUnregistered(string serverID)
        {
            // Every user whose AppServerID matches is dropped, since that server can no longer
            // deliver to them; the server ID is then broadcast through the session stream.
            this.userManager.RemoveByPredication(userData => userData.AppServerID == serverID);
            this.communicationHost.GetSessionStream().BroadcastMessage(serverID);
        }

        public void HandleInformation(string clientIP, int informationType, byte[] informationBytes)
        {
            if (informationType == 0)
            {
                // Each forwarding branch returns early when omh23vuh8c reports false, dropping the
                // packet without raising MessageSent.
                if (!this.communicationHost.omh23vuh8c())
                {
                    return;
                }

                // The contract is parsed only to read DestUserID and Action; the original bytes
                // are forwarded unchanged, so the receiving server parses the same contract.
                TransferedMessageContract request = Serializer.GetInstance().Deserialize<TransferedMessageContract>(informationBytes, 0);
                UserData userData = this.userManager.Get(request.DestUserID);

                // An unknown destination user means nothing is sent, but MessageSent is still
                // raised below.
                if (userData != null)
                {
                    this.communicationHost.GetProtocolHandler().Send(userData.AppServerID.ToString(), 0, informationBytes, true, request.Action);
                }
                if (this.MessageSent != null)
                {
                    this.MessageSent("", request.DestUserID, request.Msg.Length);
                }
            }
            else if (informationType == 1)
            {
                if (!this.communicationHost.omh23vuh8c())
                {
                    return;
                }

                TransferedMessageContract2 msgContract = Serializer.GetInstance().Deserialize<TransferedMessageContract2>(informationBytes, 0);
                // Ensures one copy per app server rather than per user. With users A and B on S1
                // and C on S2, two sends occur (S1, S2) and MessageSent fires three times. Each
                // receiving server gets the whole DestUserIDList and delivers to its own users.
                List<string> diffServerList = new List<string>();
                foreach (string connID in msgContract.DestUserIDList)
                {
                    UserData userData = this.userManager.Get(connID);
                    if (userData != null)
                    {
                        //消息转移到每个App Server上，然后各自转发给目标
                        if (diffServerList.Contains(userData.AppServerID))
                        {
                            continue;
                        }
                        diffServerList.Add(userData.AppServerID);

                        this.communicationHost.GetProtocolHandler().Send(userData.AppServerID.ToString(), 1, informationBytes, true, msgContract.Action);
                    }

                    // Raised for every listed ID, including unknown users and those whose server
                    // already received a copy.
                    if (this.MessageSent != null)
                    {
                        this.MessageSent("", connID, msgContract.Msg.Length);
                    }
                }
            }
            else if (informationType == 2)
            {
                if (!this.communicationHost.omh23vuh8c())
                {
                    return;
                }

                TransferedDependentMessageContract requestMsg = Serializer.GetInstance().Deserialize<TransferedDependentMessageContract>(informationBytes, 0);
                UserData destAppServerInfo = this.userManager.Get(requestMsg.DestUserID);//被依赖的用户的App Server信息
                if (destAppServerInfo != null)
                {
                    // Type 2 is always sent with Continue, whatever action the request carries.
                    this.communicationHost.GetProtocolHandler().Send(destAppServerInfo.AppServerID.ToString(), 2, informationBytes, true, ActionTypeOnChannelIsBusy.Continue);//发送给被跟随的用户的App Server
                }
                if (this.MessageSent != null)
                {
                    this.MessageSent("", requestMsg.DestUserID, requestMsg.Msg.Length);
                }
            }
            else if (informationType == 3)
            {
                if (!this.communicationHost.omh23vuh8c())
                {
                    return;
                }

                // Only the header is parsed, through mcl2hWi5o7().YQFG90qiiW5. The target server
                // comes from tokenAssigner using clientIP and DestUserID, not from the user
                // registry.
                var header = this.communicationHost.mcl2hWi5o7().YQFG90qiiW5(informationBytes, 0);
                string destUserID = header.DestUserID;
                string serverID = this.tokenAssigner.GetServerIDByToken(clientIP, destUserID);
                // No check is made on serverID before sending.
                this.communicationHost.GetProtocolHandler().Send(serverID, 3, informationBytes, true, ActionTypeOnChannelIsBusy.Continue);
                if (this.MessageSent != null)
                {
                    this.MessageSent(clientIP, serverID, informationBytes.Length);
                }
            }
            else if (informationType == 12)
            {
                // A server's load report; OnlineCount is passed with the sender's clientIP to
                // appManager.QYyAPZxqYI.
                PerformanceContract performance = Serializer.GetInstance().Deserialize<PerformanceContract>(informationBytes, 0);
                this.appManager.QYyAPZxqYI(clientIP, performance.OnlineCount);
            }
            else if (informationType == 13)
            {
                // The payload is a UTF-8 token. It is removed locally, then the same bytes are
                // relayed with code 13 to every connected server, the sender included.
                string token = Encoding.UTF8.GetString(informationBytes);
                this.tokenAssigner.RemoveToken(token);

                foreach (string serverID in this.communicationHost.GetConnectionInfo().GetOnlineUserList())
                {
                    this.communicationHost.GetProtocolHandler().Send(serverID, informationType, informationBytes);
                }
            }
            else if (informationType == 103)
            {
                // Codes 103 to 109 maintain the registries and skip the omh23vuh8c check used by
                // the forwarding branches.
                ApplicationServerInfo asInfo = Serializer.GetInstance().Deserialize<ApplicationServerInfo>(informationBytes, 0);                
                this.RegisterAppServer(asInfo);
            }
            else if (informationType == 104)
            {
                UserData userData = Serializer.GetInstance().Deserialize<UserData>(informationBytes, 0);
                this.RegisterUser(userData);
            }
            else if (informationType == 105)
            {
                // Bulk load through AddUsers: unlike code 104, this sends no notifications to
                // other servers.
                List<UserData> userDatas = Serializer.GetInstance().Deserialize<List<UserData>>(informationBytes, 0);
                this.AddUsers(userDatas);
            }
            else if (informationType == 106)
            {
                UserAddressContract request = Serializer.GetInstance().Deserialize<UserAddressContract>(informationBytes, 0);
                this.SetUserP2PAddress(request.UserID, request.Address);
            }
            else if (informationType == 108)
            {
                string serverID = Encoding.UTF8.GetString(informationBytes);
                this.UnregisterServer(serverID);
            }
            else if (informationType == 109)
            {
                string connID = Encoding.UTF8.GetString(informationBytes);
                this.UnregisterUser(connID);
            }
            else if (informationType == 107)
            {
                UserTagContract request = Serializer.GetInstance().Deserialize<UserTagContract>(informationBytes, 0);
                this.UpdateUserData(request.UserID, request.Tag);
            }
        }

        public byte[] HandleQuery(string clientIP, int informationType, byte[] informationBytes)
        {
            // An unmatched code falls through to return null.
            if (informationType == 101)
            {
                AcmsBaseInfo baseInfo = this.CreateBaseInfo();
                return Serializer.GetInstance().Serialize<AcmsBaseInfo>(baseInfo);
            }
            else if (informationType == 110)
            {
                int count = this.GetUserCount();
                return Serializer.GetInstance().Serialize<int>(count);
            }
            else if (informationType == 111)
            {
               return Serializer.GetInstance().Serialize<List<string>>(this.GetUserIds());
            }
            else if (informationType == 112)
            {
                string connID = Encoding.UTF8.GetString(informationBytes);
                UserData userData = this.GetUser(connID);
                return Serializer.GetInstance().Serialize<UserData>(userData);
            }
            else if (informationType == 113)
            {
                string connID = Encoding.UTF8.GetString(informationBytes);
                bool state = this.IsUserOnLine(connID);

                // BitConverter turns the bool into a single byte, and code 115 returns four bytes
                // in machine byte order. Code 110 returns the same count through Serializer
                // instead, so the two encodings differ.
                return BitConverter.GetBytes(state);
            }
            else if (informationType == 114)
            {
                List<string> incomingList = Serializer.GetInstance().Deserialize<List<string>>(informationBytes, 0);
                List<string> outComingList = this.FilterOnlineUsers(incomingList);

                return Serializer.GetInstance().Serialize<List<string>>(outComingList);
            }
            else if (informationType == 115)
            {
                int count = this.userManager.Count;
                return BitConverter.GetBytes(count);
            }
            else if (informationType == 102)
            {
                string serverID = Encoding.UTF8.GetString(informationBytes);
                bool online = this.IsServerOnline(serverID);

                return BitConverter.GetBytes(online);
            }
            else if (informationType == 116)
            {
                string connID = Encoding.UTF8.GetString(informationBytes);
                UserData userData = this.userManager.Get(connID);
                if (userData == null)
                {
                    // An unknown user yields null, the same result as an unknown code, so a caller
                    // cannot tell the two apart.
                    return null;
                }

                return Encoding.UTF8.GetBytes(userData.AppServerID);
            }
            else if (informationType == 117)
            {
                List<string> userIDList = new List<string>();
                // Fans out to every connected server except the one whose ID equals clientIP,
                // asking each with code 126 and the same payload. The calls are made one after
                // another and each waits for its reply. The lists are concatenated without
                // removing duplicates.
                foreach (string serverID in this.communicationHost.GetConnectionInfo().GetOnlineUserList())
                {
                    if (serverID == clientIP)
                    {
                        continue;
                    }

                    byte[] subUserListBytes = this.communicationHost.GetProtocolHandler().RequestWithResponse(serverID, 126, informationBytes);
                    List<string> subUserIDList = Serializer.GetInstance().Deserialize<List<string>>(subUserListBytes, 0);
                    userIDList.AddRange(subUserIDList);
                }
                byte[] ret = Serializer.GetInstance().Serialize<List<string>>(userIDList);
                return ret;
            }
            return null;
        }

        public AcmsBaseInfo CreateBaseInfo()
        {
            // Pairs bEPoJpVWxRHQyQkeywo.kveLPoVn4hAycIIjOVJ.EiBZEfTwG5 with the global maximum
            // message length.
            return new AcmsBaseInfo(bEPoJpVWxRHQyQkeywo.kveLPoVn4hAycIIjOVJ.EiBZEfTwG5, GlobalUtil.MaxLengthOfMessage);
        }

        /// <summary>
        /// 分配用户数据。
        /// </summary>
        public void RegisterUser(UserData userData)
        {
            //向所有的Server，告诉他们用户已经上线
            UserServerContract requestContract = new UserServerContract()
            { ServerID = userData.AppServerID, UserID = userData.UserID };
            // Serialized once and reused for both the 125 notice to the old server and the 127
            // broadcast.
            byte[] cachedUserInfo = Serializer.GetInstance().Serialize<UserServerContract>(requestContract);

            // The previous entry is read before Add so its AppServerID can be compared with the
            // new one.
            UserData oldUserData = this.userManager.Get(userData.UserID);
            this.userManager.Add(userData.UserID, userData);

            // UserTagModified is handed to kcI45MoidUZ on the new entry.
            userData.kcI45MoidUZ(this.UserTagModified);

            if (oldUserData != null)
            {
                ApplicationServerInfo oldServer = this.appManager.GetServer(oldUserData.AppServerID);
                // Handles a user moving between servers. For a move from S1 to S2, S1 loses one
                // from its count and gets code 125, S2 gains one below, and all servers get 127.
                if (oldServer != null && userData.AppServerID != oldUserData.AppServerID)
                {
                    oldServer.OnlineUserCount--;
                    this.communicationHost.GetProtocolHandler().Send(oldServer.ServerID, 125, cachedUserInfo, true, ActionTypeOnChannelIsBusy.Continue);
                }
            }
            // A first registration, or a move to another server, counts the user on the new server;
            // re-registering on the same server leaves the counts unchanged.
            if (oldUserData == null || userData.AppServerID != oldUserData.AppServerID)
            {
                ApplicationServerInfo server = this.appManager.GetServer(userData.AppServerID);
                if (server != null)
                {
                    server.OnlineUserCount++;
                }
            }

            //向所有Server发送登陆指令
            foreach (string serverID in this.communicationHost.GetConnectionInfo().GetOnlineUserList())
            {
                // Targets the live connection list, the user's own server included.
                this.communicationHost.GetProtocolHandler().Send(serverID, 127, cachedUserInfo, true, ActionTypeOnChannelIsBusy.Continue);
            }
        }

        private void UserTagModified(UserData userData)
        {
            //向用户所在的Server发送Tag
            UserTagContract requestContract = new UserTagContract() { UserID = userData.UserID, Tag = userData.Tag };
            byte[] cachedUserInfo = Serializer.GetInstance().Serialize<UserTagContract>(requestContract);

            // Only the user's current server receives the tag, with code 124.
            this.communicationHost.GetProtocolHandler().Send(userData.AppServerID, 124, cachedUserInfo, true, ActionTypeOnChannelIsBusy.Continue);
        }


        /// <summary>
        /// 分配用户数据。
        /// </summary>
        public void AddUsers(List<UserData> userDatas)
        {
            // Each entry raises its server's count. There is no comparison with an existing entry
            // and no notice to other servers.
            foreach (UserData userData in userDatas)
            {
                this.userManager.Add(userData.UserID, userData);

                ApplicationServerInfo server = this.appManager.GetServer(userData.AppServerID);
                if (server != null)
                {
                    server.OnlineUserCount++;
                }
            }
        }

        /// <summary>
        /// 给某个用户分配标签。
        /// </summary>
        public void UpdateUserData(string connID, byte[] tag)
        {
            UserData userData = this.userManager.Get(connID);
            if (userData == null)
            {
                return;
            }
            // Unknown users are ignored; for a known user the tag is passed to Du645O7FjoB.
            userData.Du645O7FjoB(tag);
        }

        /// <summary>
        /// 注销某个用户。
        /// </summary>
        public void UnregisterUser(string connID)
        {
            UserData userData = this.userManager.Get(connID);
            if (userData == null)
            {
                return;
            }
            // The entry is removed before servers are told, so a query arriving meanwhile already
            // sees the user as offline.
            this.userManager.Remove(connID);

            ApplicationServerInfo server = this.appManager.GetServer(userData.AppServerID);
            if (server != null)
            {
                server.OnlineUserCount--;
            }

            //向所有Server发送注销指令
            UserServerContract requestContract = new UserServerContract() { ServerID = userData.AppServerID, UserID = connID };
            byte[] cachedUserInfo = Serializer.GetInstance().Serialize<UserServerContract>(requestContract);
            // Code 128 goes to servers listed in appManager, not to the connection list that
            // RegisterUser uses, so the two target sets can differ.
            foreach (ApplicationServerInfo serverInfo in this.appManager.GetAllServers())
            {
                this.communicationHost.GetProtocolHandler().Send(serverInfo.ServerID, 128, cachedUserInfo, true, ActionTypeOnChannelIsBusy.Continue);
            }                
        }

        /// <summary>
        /// 获取所有用户相关信息。
        /// </summary>
        public List<UserData> GetAllUsers()
        {
            return this.userManager.GetAll();
        }

        /// <summary>
        /// 获取所有用户标识。
        /// </summary>
        public List<string> GetUserIds()
        {
            return this.userManager.GetKeyList();
        }

        /// <summary>
        /// 获取在线用户的数量。
        /// </summary>
        public int GetUserCount()
        {
            return this.userManager.Count;
        }

        public bool IsUserOnLine(string connID)
        {
            return this.userManager.Contains(connID);
        }

        public UserData GetUser(string connID)
        {
            return this.userManager.Get(connID);
        }

        public List<string> FilterOnlineUsers(IEnumerable<string> ideasList)
        {
            // A null input yields an empty list. Otherwise order and duplicates of online IDs are
            // preserved.
            List<string> ret = new List<string>();
            if (ideasList == null)
            {
                return ret;
            }

            foreach (string c in ideasList)
            {
                if (this.userManager.Contains(c))
                {
                    ret.Add(c);
                }
            }

            return ret;
        }

        public void SetUserP2PAddress(string connID, P2PAddress connInfo)
        {
            UserData userInfo = this.userManager.Get(connID);
            if (userInfo == null)
            {
                return;
            }

            // Unknown users are ignored.
            userInfo.SetP2PAddress(connInfo);
        }
        
        public void BroadcastInformation(int informationType, byte[] informationBytes)
        {
            // The caller's type and bytes are wrapped in Information2ServerContract and sent with
            // code 120. RequestFromServer uses code 122 and SendToServer uses code 123 for the
            // same wrapper.
            Information2ServerContract request = new Information2ServerContract() { InformationType = informationType, Info = informationBytes };
            byte[] contractBytes = Serializer.GetInstance().Serialize<Information2ServerContract>(request);
            
            foreach (string serverID in this.communicationHost.GetConnectionInfo().GetOnlineUserList())
            {
                this.communicationHost.GetProtocolHandler().Send(serverID, 120, contractBytes, true, ActionTypeOnChannelIsBusy.Continue);
            }
        }

        public void BroadcastMessage(string info)
        { 
            // Unlike BroadcastInformation, the text is sent as raw UTF-8 under code 121 with no
            // wrapper.
            byte[] bs = Encoding.UTF8.GetBytes(info);
            foreach (string serverID in this.communicationHost.GetConnectionInfo().GetOnlineUserList())
            {
                this.communicationHost.GetProtocolHandler().Send(serverID, 121, bs, true, ActionTypeOnChannelIsBusy.Continue);
            }
        }

        public byte[] RequestFromServer(string serverID, int informationType, byte[] informationBytes)
        {
            Information2ServerContract request = new Information2ServerContract() { InformationType = informationType, Info = informationBytes };
            byte[] cachedBytes = Serializer.GetInstance().Serialize<Information2ServerContract>(request);

            // Blocks until the target server replies and returns its bytes unchanged.
            byte[] ret = this.communicationHost.GetProtocolHandler().RequestWithResponse(serverID, 122, cachedBytes);
            return ret;
        }

        public bool SendToServer(string serverID, int informationType, byte[] informationBytes)
        {
            Information2ServerContract request = new Information2ServerContract() { InformationType = informationType, Info = informationBytes };
            byte[] contractBytes = Serializer.GetInstance().Serialize<Information2ServerContract>(request);
            this.communicationHost.GetProtocolHandler().Send(serverID, 123, contractBytes, true, ActionTypeOnChannelIsBusy.Continue);
            // Returns true after Send without reflecting whether delivery succeeded.
            return true;
        }

        public void RegisterAppServer(ApplicationServerInfo app)
        {
            // Registration is delegated to appManager.CCvA8pi5vM. The IP is filled in later, when
            // OnServerConnected finds the server.
            this.appManager.CCvA8pi5vM(app);
        }

        public void UnregisterServer(string ip)
        {
            this.appManager.UnregisterServer(ip);
        }

        public bool IsServerOnline(string serverID)
        {
            return this.appManager.IsServerOnline(serverID);
        }

        public int GetOnlineUserCount() 
        {
            // Reads the same count as GetUserCount.
            return this.userManager.Count;
        }
        
        public Dictionary<string, string> GetAllServerTokens() 
        {
            return this.tokenAssigner.GetAllServerTokens();
        }

        public void CloseConnection()
        {
            // Closes the host that every send and broadcast in this class goes through.
            this.communicationHost.Close();
        }
    }
}
