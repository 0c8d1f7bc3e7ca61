/*
 * Keeps a directory of users and application servers and routes traffic between those servers.
 * HandleInformation handles one-way messages and HandleQuery answers requests; both pick a branch
 * from an integer type code. Message types 0 to 3 carry payloads that are forwarded to the server
 * hosting the destination, types 12 and 13 handle load and tokens, and types 103 to 109 maintain
 * the registries. Two pieces of state are shared: userManager, keyed by user ID, and
 * serverRegistry, whose per-server OnlineUserCount is raised and lowered by RegisterUser, AddUsers
 * and RemoveUser. Outgoing traffic goes through chatClient's protocol handler with type codes 120
 * to 128.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ESBasic;
using ESBasic.Loggers;
using SOLTADEX;
using SOLTADEX.Communication;
using SOLTADEX.Communication.Basic.Server;
using SOLTADEX.Communication.Platform.Platform;
using SOLTADEX.Communication.Platform.Core;
using ESBasic.ObjectManagement.Managers;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using App.ServerRegistry;
using ClientNetwork;
using PropertySerialization;


namespace UserRouting
{
    using Encoding = System.Text.Encoding;

    class UserRouter : ServerRouting.IMessageSender, InformationHandling.IConnectionHost
    {
        /// <summary>
        /// Raised once per forwarded message or per destination. The arguments are the source IP
        /// (empty for types 0 to 2), then the destination user or server ID, then a byte count.
        /// </summary>
        public event CbGeneric<string, string, int> DataReceived;

        /// <summary>
        /// Holds the registered application servers, keyed by server ID. Its OnlineUserCount values
        /// are edited in place by the user methods below.
        /// </summary>
        private ServerRegistry2 serverRegistry;
        protected IAgileLogger logger;
        private IServerTokenAssigner serverTokenAssigner;
        /// <summary>
        /// Maps each user ID to its UserData. AppServerID in each entry decides where forwarded
        /// messages for that user go.
        /// </summary>
        private ObjectManager<string, UserData> userManager;
        private ChatClient chatClient;

        public void AddDataReceivedHandler(CbGeneric<string, string, int> handler)
        {
            // Delegate.Combine on a null DataReceived returns the handler itself. Delegate.Remove
            // yields null once the last handler is gone, which is why every raise below checks for
            // null first.
            DataReceived = (CbGeneric<string, string, int>)Delegate.Combine(DataReceived, handler);
        }

        public void RemoveDataReceivedHandler(CbGeneric<string, string, int> handler)
        {
            DataReceived = (CbGeneric<string, string, int>)Delegate.Remove(DataReceived, handler);
        }

        /// <summary>
        /// Uses the disconnected user's UserID as a server ID when unregistering.
        /// </summary>
        private void OnServerUserDisconnected(UserData user, DisconnectReason reason)
        {
            serverRegistry.UnregisterServer(user.UserID);
        }

        /// <summary>
        /// Overwrites the registered IP with the address the connection actually came from. Does
        /// nothing if no server is registered under the user's ID.
        /// </summary>
        private void UpdateServerAddress(UserData user)
        {
            ApplicationServerInfo info = serverRegistry.GetServer(user.UserID);
            if (info != null)
            {
                info.IP = user.Address.Address.ToString();
            }
        }

        /// <summary>
        /// Drops every user whose AppServerID matches, then announces the server ID through the
        /// session stream.
        /// </summary>
        private void RemoveUsersOfServer(string serverID)
        {
            userManager.RemoveByPredication(delegate (UserData user)
            {
                return user.AppServerID == serverID;
            });
            chatClient.GetSessionStream().BroadcastMessageToUsers(serverID);
        }

        /// <summary>
        /// Unknown type codes match no branch and are ignored. Each branch returns, so only one
        /// branch runs per call.
        /// </summary>
        public void HandleInformation(string aIP, int theType, byte[] theInfo)
        {
            if (theType == 0)
            {
                // When the transport is not ready, the message is dropped without an error and
                // DataReceived is not raised.
                if (!chatClient.IsTransportReady())
                {
                    return;
                }
                // The contract is deserialized only to learn the destination and busy-channel
                // action. The original bytes in theInfo are forwarded unchanged under the same
                // type 0.
                TransferedMessageContract transferedMessageContract = Serializer.GetInstance().Deserialize<TransferedMessageContract>(theInfo, 0);
                UserData userData = userManager.Get(transferedMessageContract.DestUserID);
                if (userData != null)
                {
                    chatClient.GetProtocolHandler().Send(userData.AppServerID, 0, theInfo, true, transferedMessageContract.Action);
                }
                // Raised even when the destination user is unknown and nothing was sent.
                if (this.DataReceived != null)
                {
                    this.DataReceived("", transferedMessageContract.DestUserID, transferedMessageContract.Msg.Length);
                }
                return;
            }
            if (theType == 1)
            {
                if (!chatClient.IsTransportReady())
                {
                    return;
                }
                TransferedMessageContract2 transferedMessageContract2 = Serializer.GetInstance().Deserialize<TransferedMessageContract2>(theInfo, 0);
                // Records which servers already received this payload, so each server gets it once
                // even when it hosts several recipients. Example: A and B on S1 and C on S2 gives
                // two sends, to S1 and then S2, but DataReceived fires three times.
                List<string> multiSendSent = new List<string>();
                foreach (string destUserID in transferedMessageContract2.DestUserIDList)
                {
                    UserData userData2 = userManager.Get(destUserID);
                    if (userData2 != null)
                    {
                        if (multiSendSent.Contains(userData2.AppServerID))
                        {
                            continue;
                        }
                        multiSendSent.Add(userData2.AppServerID);
                        chatClient.GetProtocolHandler().Send(userData2.AppServerID, 1, theInfo, true, transferedMessageContract2.Action);
                    }
                    // Sits inside the loop, so it is raised for every destination ID, including
                    // unknown users.
                    if (this.DataReceived != null)
                    {
                        this.DataReceived("", destUserID, transferedMessageContract2.Msg.Length);
                    }
                }
                return;
            }
            if (theType == 2)
            {
                if (!chatClient.IsTransportReady())
                {
                    return;
                }
                TransferedDependentMessageContract transferedDependentMessageContract = Serializer.GetInstance().Deserialize<TransferedDependentMessageContract>(theInfo, 0);
                UserData userData3 = userManager.Get(transferedDependentMessageContract.DestUserID);
                if (userData3 != null)
                {
                    // Unlike types 0 and 1, this type always uses Continue rather than an action
                    // carried in the contract.
                    chatClient.GetProtocolHandler().Send(userData3.AppServerID, 2, theInfo, true, ActionTypeOnChannelIsBusy.Continue);
                }
                if (this.DataReceived != null)
                {
                    this.DataReceived("", transferedDependentMessageContract.DestUserID, transferedDependentMessageContract.Msg.Length);
                }
                return;
            }
            if (theType == 3)
            {
                if (!chatClient.IsTransportReady())
                {
                    return;
                }
                // Type 3 is not looked up in userManager. The server is chosen by the token
                // assigner from the sender IP and the parsed destination ID.
                var tokenMessage = ((ByteReader)chatClient.GetLocalUser()).ParsePacket(theInfo, 0);
                string destUserID = tokenMessage.DestUserID;
                string serverIDByToken = serverTokenAssigner.GetServerIDByToken(aIP, destUserID);
                chatClient.GetProtocolHandler().Send(serverIDByToken, 3, theInfo, true, ActionTypeOnChannelIsBusy.Continue);
                if (this.DataReceived != null)
                {
                    // The byte count here is the whole raw packet, whereas types 0 to 2 report the
                    // contract's Msg length.
                    this.DataReceived(aIP, serverIDByToken, theInfo.Length);
                }
                return;
            }
            if (theType == 12)
            {
                PerformanceContract performanceContract = Serializer.GetInstance().Deserialize<PerformanceContract>(theInfo, 0);
                // The load report is keyed by the sender's IP, not by a server ID taken from the
                // payload.
                serverRegistry.UpdateOnlineUserCount(aIP, performanceContract.OnlineCount);
                return;
            }
            if (theType == 13)
            {
                // The payload is a UTF-8 token. It is removed locally first, then the same bytes
                // are relayed as type 13 to every online connection, the sender included.
                string token = Encoding.UTF8.GetString(theInfo);
                serverTokenAssigner.RemoveToken(token);
                foreach (string text in chatClient.GetConnectionInfo().GetOnlineUserList())
                {
                    chatClient.GetProtocolHandler().Send(text, theType, theInfo);
                }
                return;
            }
            if (theType == 103)
            {
                ApplicationServerInfo applicationServerInfo = Serializer.GetInstance().Deserialize<ApplicationServerInfo>(theInfo, 0);
                RegisterServer(applicationServerInfo);
                return;
            }
            if (theType == 104)
            {
                // Goes through RegisterUser, so counts are adjusted and a type-127 broadcast
                // follows.
                UserData userData4 = Serializer.GetInstance().Deserialize<UserData>(theInfo, 0);
                RegisterUser(userData4);
                return;
            }
            if (theType == 105)
            {
                // Bulk path through AddUsers, which neither broadcasts nor checks for existing
                // entries.
                List<UserData> list = Serializer.GetInstance().Deserialize<List<UserData>>(theInfo, 0);
                AddUsers(list);
                return;
            }
            if (theType == 106)
            {
                UserAddressContract userAddressContract = Serializer.GetInstance().Deserialize<UserAddressContract>(theInfo, 0);
                SetUserP2PAddress(userAddressContract.UserID, userAddressContract.Address);
                return;
            }
            if (theType == 108)
            {
                string serverID = Encoding.UTF8.GetString(theInfo);
                UnregisterServerById(serverID);
                return;
            }
            if (theType == 109)
            {
                string text2 = Encoding.UTF8.GetString(theInfo);
                RemoveUser(text2);
                return;
            }
            if (theType == 107)
            {
                UserTagContract userTagContract = Serializer.GetInstance().Deserialize<UserTagContract>(theInfo, 0);
                // RegisterUser subscribes SendUserTag to each registered user's tag changes.
                // Unknown user IDs are ignored.
                ForwardToUser(userTagContract.UserID, userTagContract.Tag);
            }
        }

        /// <summary>
        /// Returns null for unrecognised types, and for type 116 when the user is unknown. Type 112
        /// serializes whatever GetUser returns, which may be null.
        /// </summary>
        public byte[] HandleQuery(string aIP, int theType, byte[] theInfo)
        {
            byte[] array = null;
            if (theType == 101)
            {
                AcmsBaseInfo source = CreateAcmsBaseInfo();
                array = Serializer.GetInstance().Serialize(source);
                return array;
            }
            if (theType == 110)
            {
                // Type 110 serializes the count, while type 115 below returns the raw 4-byte
                // BitConverter form of the same count.
                int count = ReadOnlineUserCount();
                array = Serializer.GetInstance().Serialize(count);
                return array;
            }
            if (theType == 111)
            {
                List<string> userIDs = GetUserIds();
                array = Serializer.GetInstance().Serialize(userIDs);
                return array;
            }
            if (theType == 112)
            {
                string userID = Encoding.UTF8.GetString(theInfo);
                UserData userData2 = GetUser(userID);
                array = Serializer.GetInstance().Serialize(userData2);
                return array;
            }
            if (theType == 113)
            {
                string text = Encoding.UTF8.GetString(theInfo);
                bool b = IsUserOnLine(text);
                // BitConverter encodes a bool as a single byte, 1 or 0.
                array = BitConverter.GetBytes(b);
                return array;
            }
            if (theType == 114)
            {
                List<string> list = Serializer.GetInstance().Deserialize<List<string>>(theInfo, 0);
                List<string> obj = FilterExistingUsers(list);
                array = Serializer.GetInstance().Serialize(obj);
                return array;
            }
            if (theType == 115)
            {
                int b2 = userManager.Count;
                // BitConverter uses the machine's byte order for the 4 bytes.
                array = BitConverter.GetBytes(b2);
                return array;
            }
            if (theType == 102)
            {
                string serverID = Encoding.UTF8.GetString(theInfo);
                bool online = IsServerOnline(serverID);
                array = BitConverter.GetBytes(online);
                return array;
            }
            if (theType == 116)
            {
                string userID2 = Encoding.UTF8.GetString(theInfo);
                UserData userData3 = userManager.Get(userID2);
                if (userData3 == null)
                {
                    return null;
                }
                array = Encoding.UTF8.GetBytes(userData3.AppServerID);
                return array;
            }
            if (theType == 117)
            {
                List<string> allUserIDs = new List<string>();
                // Asks every other connection for its user list with a type-126 request and
                // concatenates the answers. This makes one blocking round trip per connection and
                // skips the connection whose ID equals aIP.
                foreach (string serverID2 in chatClient.GetConnectionInfo().GetOnlineUserList())
                {
                    if (serverID2 != aIP)
                    {
                        byte[] result = chatClient.GetProtocolHandler().RequestWithResponse(serverID2, 126, theInfo);
                        List<string> serverUserIDs = Serializer.GetInstance().Deserialize<List<string>>(result, 0);
                        allUserIDs.AddRange(serverUserIDs);
                    }
                }
                array = Serializer.GetInstance().Serialize(allUserIDs);
            }
            return array;
        }

        /// <summary>
        /// The answer to query 101: a fixed-size beacon type plus the global maximum message
        /// length.
        /// </summary>
        public AcmsBaseInfo CreateAcmsBaseInfo()
        {
            return new AcmsBaseInfo(BeaconMessageType.FixedSize, GlobalUtil.MaxLengthOfMessage);
        }

        /// <summary>
        /// Registers or re-registers a user, keeps per-server counts consistent and tells all
        /// connections with type 127. Example: if U moves from S1 (count 10) to S2 (count 5), S1
        /// drops to 9 and receives 125, and S2 rises to 6. Re-registering on the same server leaves
        /// both counts unchanged.
        /// </summary>
        public void RegisterUser(UserData user)
        {
            UserServerContract userServerContract = new UserServerContract
            {
                ServerID = user.AppServerID,
                UserID = user.UserID
            };
            byte[] info2 = Serializer.GetInstance().Serialize(userServerContract);
            // The previous entry must be read before Add, because it is needed to tell a new login
            // from a move between servers.
            UserData userData = userManager.Get(user.UserID);
            userManager.Add(user.UserID, user);
            // The handler is attached to the incoming UserData object, so later tag changes on it
            // are pushed to its server.
            user.AddTagChangedHandler(new CbGeneric<UserData>(SendUserTag));
            if (userData != null)
            {
                ApplicationServerInfo server = serverRegistry.GetServer(userData.AppServerID);
                // If the old server is no longer registered, it is neither decremented nor
                // notified, but the new server below is still incremented.
                if (server != null && user.AppServerID != userData.AppServerID)
                {
                    server.OnlineUserCount--;
                    chatClient.GetProtocolHandler().Send(server.ServerID, 125, info2, true, ActionTypeOnChannelIsBusy.Continue);
                }
                if (user.AppServerID != userData.AppServerID)
                {
                    ApplicationServerInfo newServer = serverRegistry.GetServer(user.AppServerID);
                    if (newServer != null)
                    {
                        newServer.OnlineUserCount++;
                    }
                }
            }
            else
            {
                ApplicationServerInfo server2 = serverRegistry.GetServer(user.AppServerID);
                if (server2 != null)
                {
                    server2.OnlineUserCount++;
                }
            }
            foreach (string item in chatClient.GetConnectionInfo().GetOnlineUserList())
            {
                chatClient.GetProtocolHandler().Send(item, 127, info2, true, ActionTypeOnChannelIsBusy.Continue);
            }
        }

        /// <summary>
        /// Sends type 124 only to the user's own application server, carrying the user ID and
        /// current tag.
        /// </summary>
        private void SendUserTag(UserData user)
        {
            UserTagContract userTagContract = new UserTagContract
            {
                UserID = user.UserID,
                Tag = user.Tag
            };
            byte[] info = Serializer.GetInstance().Serialize(userTagContract);
            chatClient.GetProtocolHandler().Send(user.AppServerID, 124, info, true, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// Each listed user adds one to its server's count. Unlike RegisterUser, there is no
        /// previous-entry check, no tag handler and no broadcast.
        /// </summary>
        public void AddUsers(List<UserData> theUserDataList)
        {
            foreach (UserData theUserData in theUserDataList)
            {
                userManager.Add(theUserData.UserID, theUserData);
                ApplicationServerInfo server = serverRegistry.GetServer(theUserData.AppServerID);
                if (server != null)
                {
                    server.OnlineUserCount++;
                }
            }
        }

        /// <summary>
        /// Unknown user IDs are ignored.
        /// </summary>
        public void ForwardToUser(string userID, byte[] tag)
        {
            UserData user = userManager.Get(userID);
            if (user != null)
            {
                user.SetTag(tag);
            }
        }

        /// <summary>
        /// Unknown IDs return early, with no count change and no notification.
        /// </summary>
        public void RemoveUser(string userID)
        {
            UserData userData = userManager.Get(userID);
            if (userData == null)
            {
                return;
            }
            userManager.Remove(userID);
            ApplicationServerInfo server = serverRegistry.GetServer(userData.AppServerID);
            if (server != null)
            {
                server.OnlineUserCount--;
            }
            UserServerContract userServerContract = new UserServerContract
            {
                ServerID = userData.AppServerID,
                UserID = userID
            };
            byte[] info = Serializer.GetInstance().Serialize(userServerContract);
            // The type-128 notice goes to every server in the registry, whereas RegisterUser
            // broadcasts to the connection list.
            List<ApplicationServerInfo> all = serverRegistry.GetAllServers();
            foreach (ApplicationServerInfo appServer in all)
            {
                chatClient.GetProtocolHandler().Send(appServer.ServerID, 128, info, true, ActionTypeOnChannelIsBusy.Continue);
            }
        }

        public List<UserData> GetAllUsers()
        {
            return userManager.GetAll();
        }

        public List<string> GetUserIds()
        {
            return userManager.GetKeyList();
        }

        public int ReadOnlineUserCount()
        {
            return userManager.Count;
        }

        public bool IsUserOnLine(string userID)
        {
            return userManager.Contains(userID);
        }

        public UserData GetUser(string userID)
        {
            return userManager.Get(userID);
        }

        /// <summary>
        /// A null input gives an empty list. Input order is kept, and duplicate known IDs appear
        /// once per occurrence.
        /// </summary>
        public List<string> FilterExistingUsers(IEnumerable<string> userIDs)
        {
            List<string> list = new List<string>();
            if (userIDs == null)
            {
                return list;
            }
            foreach (string item in userIDs)
            {
                if (userManager.Contains(item))
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Ignored when the user is not registered.
        /// </summary>
        public void SetUserP2PAddress(string userID, P2PAddress address)
        {
            UserData userData = userManager.Get(userID);
            if (userData != null)
            {
                userData.SetP2PAddress(address);
            }
        }

        /// <summary>
        /// Wraps the type and payload in an envelope and sends it as type 120 to every online
        /// connection.
        /// </summary>
        public void BroadcastInformation(int theType, byte[] theInfo)
        {
            Information2ServerContract information2ServerContract = new Information2ServerContract
            {
                InformationType = theType,
                Info = theInfo
            };
            byte[] info = Serializer.GetInstance().Serialize(information2ServerContract);
            foreach (string item in chatClient.GetConnectionInfo().GetOnlineUserList())
            {
                chatClient.GetProtocolHandler().Send(item, 120, info, true, ActionTypeOnChannelIsBusy.Continue);
            }
        }

        /// <summary>
        /// Sends the UTF-8 text as type 121 to every online connection.
        /// </summary>
        public void BroadcastMessageToUsers(string theInfo)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(theInfo);
            foreach (string item in chatClient.GetConnectionInfo().GetOnlineUserList())
            {
                chatClient.GetProtocolHandler().Send(item, 121, bytes, true, ActionTypeOnChannelIsBusy.Continue);
            }
        }

        /// <summary>
        /// Same envelope as BroadcastInformation, sent as type 122 to one server. Blocks until that
        /// server returns a response.
        /// </summary>
        public byte[] SendQueryToServer(string aServerID, int theType, byte[] theInfo)
        {
            Information2ServerContract information2ServerContract = new Information2ServerContract
            {
                InformationType = theType,
                Info = theInfo
            };
            byte[] info = Serializer.GetInstance().Serialize(information2ServerContract);
            return chatClient.GetProtocolHandler().RequestWithResponse(aServerID, 122, info);
        }

        /// <summary>
        /// Sent as type 123. Always returns true, regardless of whether the send succeeds.
        /// </summary>
        public bool SendInformationToServer(string aServerID, int theType, byte[] theInfo)
        {
            Information2ServerContract information2ServerContract = new Information2ServerContract
            {
                InformationType = theType,
                Info = theInfo
            };
            byte[] info = Serializer.GetInstance().Serialize(information2ServerContract);
            chatClient.GetProtocolHandler().Send(aServerID, 123, info, true, ActionTypeOnChannelIsBusy.Continue);
            return true;
        }

        public void RegisterServer(ApplicationServerInfo aServerInfo)
        {
            this.serverRegistry.RegisterServer(aServerInfo);
        }

        public void UnregisterServerById(string targetServerID)
        {
            this.serverRegistry.UnregisterServer(targetServerID);
        }

        public bool IsServerOnline(string serverID)
        {
            return this.serverRegistry.IsServerOnline(serverID);
        }

        /// <summary>
        /// Returns the number of users, not servers. It matches ReadOnlineUserCount.
        /// </summary>
        public int GetOnlineUserCount()
        {
            return this.userManager.Count;
        }

        public Dictionary<string, string> GetAllServerTokens()
        {
            return this.serverTokenAssigner.GetAllServerTokens();
        }

        /// <summary>
        /// Shuts down the chat client. Later sends and requests depend on that client.
        /// </summary>
        public void Close()
        {
            this.chatClient.Close();
        }
    }
}
