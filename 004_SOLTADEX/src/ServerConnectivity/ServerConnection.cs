/*
 * Connects an application server to a logon server over a channel and relays messages between that
 * server and the users connected locally. Configuration arrives through the Set methods, which
 * must run before ConnectAndLogOn, because it subscribes to userManager events, logs on with
 * serverConfig.ServerID, registers through userClient and checks message-size settings. The
 * outgoing Send methods wrap a Message in a serialized contract and pass it to the channel manager
 * under a numeric type. HandleInformation and HandleQuery take incoming types and dispatch them,
 * with types 0, 1 and 2 ending at the local user lookup in SendToLocalUser or
 * SendDependentToLocalUser. A background KeepAliveLoop reports the user count while connected,
 * until Shutdown sets closed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using bEPoJpVWxRHQyQkeywo;
using Contracts2;
using ESBasic;
using ESBasic.Loggers;
using InformationHandlers;
using JJpBNMUabshSZ8OfgT2;
using jwquhdNga4nhY1lcJiG;
using NameFiltering;
using InformationHandling;
using SOLTADEX;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Plus.Application.Basic;
using SOLTADEX.Communication.Platform.Core;
using Soltadex.Client;
using Pjb72xxzr2N1T6RXThx;
using Resources;
using PropertySerialization;
using T9pKZcNDJJgiQqLQAUV;
using Transports;
using uc5Aa2E8wqdlxlWO5SZ;
using Uol3cTZhsnpvR9tESk1;
using UserServiceClient;
using WtRvbMxLLte3KLrvVZ4;

namespace ServerConnectivity
{
    internal class ServerConnection : IConnectionHost, IMessageForwarder
    {
        #region 上层应用逻辑相关

        #region 成员
        /// <summary>
        /// Message handler passed to ConnectAndLogOn; type-121 information is handed to an object
        /// obtained from it.
        /// </summary>
        private ISink sink;
        DefaultChannel channel = null;
        ServerUserClient userClient = null;
        private IUserManager userManager;
        private ServerConfiguration serverConfig;
        private IInformationHandler informationHandler = null;
        /// <summary>
        /// Keep-alive period in seconds. A value of 0 or less stops ConnectAndLogOn from starting
        /// KeepAliveLoop; otherwise it is the sleep between loop passes.
        /// </summary>
        private int reconnectIntervalSeconds;
        /// <summary>
        /// Set by SetMessageRouter. It decodes and forwards type-3 messages and sends dependent
        /// messages. SendToLocalUser casts it to Channels3.IChannel, so the object given must
        /// implement that interface too.
        /// </summary>
        IChannelListener channelListener = null;
        protected IAgileLogger logger;
        private QueryProvider queryProvider;
        private NameFilter textSink = null;
        /// <summary>
        /// Set by Shutdown and polled by KeepAliveLoop at the top of each pass.
        /// </summary>
        private bool closed;
        private DateTime lastKeepAliveTime;

        #endregion

        /// <summary>
        /// Hands out the channel field as a FileTransferService; null until channel is assigned.
        /// </summary>
        public FileTransferService GetServerClient()
        {
            return channel;
        }

        public IUserNotifier GetServerRegistry()
        {
            return userClient;
        }

        public void SetUserManager(IUserManager manager)
        {
            userManager = manager;
        }

        public void SetServerConfig(ServerConfiguration config)
        {
            serverConfig = config;
        }

        public void SetInformationHandler(IInformationHandler handler)
        {
            // A null argument is replaced by a new InformationHandler, so types 120, 122 and 123
            // reach a handler once this setter has run.
            informationHandler = handler ?? new InformationHandler();
        }

        public int GetReconnectIntervalSeconds()
        {
            return reconnectIntervalSeconds;
        }

        public void SetReconnectIntervalSeconds(int seconds)
        {
            reconnectIntervalSeconds = seconds;
        }

        public void SetMessageRouter(IChannelListener listener)
        {
            channelListener = listener;
        }

        public IAgileLogger GetLogger()
        {
            return logger;
        }

        public void SetLogger(IAgileLogger agileLogger)
        {
            // Null is ignored and the earlier logger is kept.
            if (agileLogger != null)
            {
                logger = agileLogger;
            }
        }

        public void SetQueryProvider(QueryProvider provider)
        {
            queryProvider = provider;
        }

        public void SetTextSink(NameFilter filter)
        {
            textSink = filter;
        }

        public NameFilter GetTextSink()
        {
            return textSink;
        }

        /// <summary>
        /// 启动服务器
        /// </summary>
        public void ConnectAndLogOn(string platformFullPath, int applicationID, ISink messageHandler)
        {
            // Stored first because HandleInformation type 121 reads sink, and incoming traffic can
            // begin once the channel logs on below.
            sink = messageHandler;
            //Register Server event based on your interest.根据你的需要设置各种事件。
            userManager.SomeOneConnected += OnSomeOneConnected;
            userManager.SomeOneDisconnected += OnSomeOneDisconnected;
            // Address and tag changes of local users are registered through these two userManager
            // methods and pushed to userClient by OnUserAddressChanged and OnUserTagChanged.
            userManager.KsDGVFlv8qX(OnUserAddressChanged);
            userManager.lR5GVbGPxlP(OnUserTagChanged);
            //keep alive with Logon Server, 保持与登陆服务器的连接状态
            if (reconnectIntervalSeconds > 0)
            {
                // The loop starts before logon, but it checks channel.Connected on each pass, so
                // it sends nothing until the logon below succeeds.
                System.Threading.Tasks.Task.Run(KeepAliveLoop);
            }
            //if it will keep its connection to logon server automatically, please set the 'AutoReconnect' as true. 
            channel.AutoReconnect = true;
            channel.Advanced.M40Gq92U5wr(60);
            // Handlers are attached before Initialize so that an interruption or relogon after the
            // first logon is observed.
            channel.ConnectionInterrupted += OnConnectionInterrupted;
            channel.RelogonCompleted += OnRelogonCompleted;
            //logon of logon server
            LogonResponse logonResponse = channel.Initialize(serverConfig.ServerID.ToString(), "", platformFullPath, applicationID, this);
            // HadLoggedOn gets its own message formatted with the server ID, and any other failure
            // appends the LogonResult name. Either way the method throws and the registration
            // below does not happen.
            if (logonResponse.LogonResult != LogonResult.Succeed)
            {
                if (logonResponse.LogonResult == LogonResult.HadLoggedOn)
                {
                    throw new Exception(String.Format(ResourceStringDecoder.DecodeResourceString(21510), serverConfig.ServerID));
                }
                throw new Exception(ResourceStringDecoder.DecodeResourceString(21572) + logonResponse.LogonResult.ToString());
            }
            // userClient gets the logged-on channel before RegisterServer uses it.
            userClient.SetTransport(channel);
            ApplicationServerInfo info = new ApplicationServerInfo(serverConfig);
            //register to accesss server by self.
            userClient.RegisterServer(info);
            AcmsBaseInfo acmsInfo = userClient.GetServerInfo();
            // Both sides must agree on the maximum message length and on the header length. A
            // mismatch throws, but only after registration has already been sent.
            bool maxLenOfMsgOK = acmsInfo.MaxLengthOfMessage == GlobalUtil.MaxLengthOfMessage;
            if (!maxLenOfMsgOK)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(21648));
            }
            bool messageLenOK = acmsInfo.MessageHeaderLen == BeaconMessageType.EiBZEfTwG5;//test the length of message header, the length of the includes itself.
            if (!messageLenOK)
            {
                throw new Exception(ResourceStringDecoder.DecodeResourceString(21764));
            }
        }

        /// <summary>
        /// Runs after the channel's automatic reconnect logs on again. A failed relogon is ignored.
        /// On success the server is registered anew, with its IP taken from the logon manager's
        /// endpoint, and then every user that userManager reports is passed to userClient again.
        /// </summary>
        void OnRelogonCompleted(LogonResponse a)
        {
            if (a.LogonResult != LogonResult.Succeed)
            {
                return;
            }
            logger.LogWithTime(ResourceStringDecoder.DecodeResourceString(21878));
            //register
            ApplicationServerInfo info = new ApplicationServerInfo(serverConfig);
            info.IP = channel.GetLogonManager().HxFGub0x1tA().Address.ToString();
            //register to accesss server by self.
            userClient.RegisterServer(info);

            List<UserData> aliveUsers = userManager.t2DGuvffbNf();
            userClient.wyHGqWCgGHw(aliveUsers);
        }

        private void OnConnectionInterrupted()
        {
            logger.LogWithTime(ResourceStringDecoder.DecodeResourceString(21916));
        }

        /// <summary>
        ///  此方法不要直接调用。
        /// </summary>
        public void HandleInformation(string applicationID, int messageType,  byte[] content)  
        {
            // Types 0, 1 and 2 share one decoding. The contract's Msg bytes start with a header
            // parsed at offset 0, two header values give the DataBuffer's bounds inside Msg, and
            // the header cast to MessageKind plus a null endpoint forms the MessageBuffer
            // delivered locally. Type 0 targets one user. Any type not tested in this method is
            // ignored.
            if (messageType == 0)
            {
                TransferedMessageContract receivedContract = Serializer.GetInstance().Deserialize<TransferedMessageContract>(content, 0);
                BeaconMessageType header = BeaconMessageType.cUdZy5OB27(receivedContract.Msg, 0);
                DataBuffer dataBufferBlock = new DataBuffer(receivedContract.Msg, header.RSeG9NuUbk3(), header.dheG9bFbNvb());
                MessageBuffer w = new MessageBuffer((MessageKind)header, dataBufferBlock, (IPEndPoint)null);
                SendToLocalUser(w, receivedContract.DestUserID, true, receivedContract.Action);
                return;
            }
            if (messageType == 1)
            {
                // Type 1 carries a destination list. The same MessageBuffer is handed to
                // SendToLocalUser for each ID, and IDs not connected here are skipped because
                // SendToLocalUser returns false for them.
                TransferedMessageContract2 receivedContract = Serializer.GetInstance().Deserialize<TransferedMessageContract2>(content, 0);
                BeaconMessageType header = BeaconMessageType.cUdZy5OB27(receivedContract.Msg, 0);
                DataBuffer dataBufferBlock = new DataBuffer(receivedContract.Msg, header.RSeG9NuUbk3(), header.dheG9bFbNvb());
                MessageBuffer w = new MessageBuffer((MessageKind)header, dataBufferBlock, (IPEndPoint)null);
                foreach (string dest in receivedContract.DestUserIDList)
                {
                    SendToLocalUser(w, dest, true, receivedContract.Action);
                }
                return;
            }
            if (messageType == 2)
            {
                // Type 2 keeps the posting token, discard count and dependency flag set by
                // SendDependentMessage.
                TransferedDependentMessageContract receivedContract = Serializer.GetInstance().Deserialize<TransferedDependentMessageContract>(content, 0);
                BeaconMessageType header = BeaconMessageType.cUdZy5OB27(receivedContract.Msg, 0);
                DataBuffer dataBufferBlock = new DataBuffer(receivedContract.Msg, header.RSeG9NuUbk3(), header.dheG9bFbNvb());
                MessageBuffer w = new MessageBuffer((MessageKind)header, dataBufferBlock, (IPEndPoint)null);
                SendDependentToLocalUser(w, receivedContract.DestUserID, true, receivedContract.Token4RecordPosting, receivedContract.DiscardPostingCount, receivedContract.DependOnPre);
                return;
            }
            if (messageType == 3)
            {
                // Type 3 is decoded by the channel's LogSink and then passed through
                // channelListener. A null result means nothing is forwarded.
                Message receivedContract = channel.LogSink().BwJG9mWcaIU(content, 0);
                Message receive = channelListener.VmaGu5b5etl(receivedContract);
                if (receive != null)
                {
                    channelListener.lbnGq4Keuya(receive);
                }
                return;
            }

            if (messageType == 13)
            {
                // Type 13 text is UTF-8, the same encoding SendTextMessage uses for it.
                String text = Encoding.UTF8.GetString(content);
                textSink.RemoveReservedName(text);
                return;
            }
            if (messageType == 127)
            {
                // Types 127 and 128 raise connect and disconnect notifications on userClient for a
                // user on the given server.
                UserServerContract usrInfo = Serializer.GetInstance().Deserialize<UserServerContract>(content, 0);
                userClient.RaiseUserConnected(usrInfo.UserID, usrInfo.ServerID);
                return;
            }
            if (messageType == 128)
            {
                UserServerContract usrInfo = Serializer.GetInstance().Deserialize<UserServerContract>(content, 0);
                userClient.RaiseUserDisconnected(usrInfo.UserID, usrInfo.ServerID);
                return;
            }
            if (messageType == 120)
            {
                Information2ServerContract receivedContract = Serializer.GetInstance().Deserialize<Information2ServerContract>(content, 0);
                informationHandler.HandleNotice(applicationID, receivedContract.InformationType, receivedContract.Info);
                return;
            }
            if (messageType == 121)
            {
                String text = Encoding.UTF8.GetString(content);
                sink.FS2GqKns9q1().OhgGo3Sw3t6(text);
                return;
            }
            if (messageType == 123)
            {
                Information2ServerContract receivedContract = Serializer.GetInstance().Deserialize<Information2ServerContract>(content, 0);
                informationHandler.HandleInformation(applicationID, receivedContract.InformationType, receivedContract.Info);
                return;
            }
            if (messageType == 124)
            {
                UserTagContract data = Serializer.GetInstance().Deserialize<UserTagContract>(content, 0);
                // Tag updates for a user that userManager does not know are dropped.
                UserData user = userManager.GetUserData(data.UserID);
                if (user != null)
                {
                   user.Du645O7FjoB(data.Tag);
                }
                return;
            }
            if (messageType == 125)
            {
                UserServerContract data = Serializer.GetInstance().Deserialize<UserServerContract>(content, 0);
                userManager.eKrGuoYA9I2(data.UserID, data.ServerID);
                return;
            }
        }
       
        /// <summary>
        /// 处理服务器关于询问的情况。需要返回相关结果。
        /// </summary>
        public byte[] HandleQuery(string applicationID, int messageType,  byte[] content)
        {
            // Type 122 queries go to informationHandler, and its bytes are returned as the reply.
            // Type 126 passes the UTF-8 text to queryProvider and returns the resulting string
            // list serialized. Any other type returns null.
            if (messageType == 122)
            {
                Information2ServerContract receivedContract = Serializer.GetInstance().Deserialize<Information2ServerContract>(content, 0);
                byte[] result = informationHandler.HandleQuery(applicationID, receivedContract.InformationType, receivedContract.Info);
                return result;
            }

            if (messageType == 126)
            {
                List<string> colList = queryProvider.vdhGordmC08(System.Text.Encoding.UTF8.GetString(content));
                byte[] result = Serializer.GetInstance().Serialize<List<string>>(colList);
                return result;
            }

            return null;
        }

        /// <summary>
        /// 向指定的用户id发送信息. 
        /// destUserID, 发送时的目标用户ID，不一定是当前连接的用户的ID.
        /// </summary>
        private bool SendDependentToLocalUser(Message block, string destUserID, bool requireDelivery, string token4Log, int discardPostingCount, bool dependOnPre)
        {
            // A destination without an endpoint in userManager is not connected here, so false is
            // returned and nothing is sent. Otherwise delivery goes through channelListener with
            // the dependency settings.
            IPEndPoint connectedPoint = userManager.U9vGuqIVQct(destUserID); //destUserID is either user id or Route object. may return null.
            if (connectedPoint == null)
            {
                return false;
            }

           bool succ = channelListener.eonGuseOKZu(block, destUserID, token4Log, discardPostingCount, dependOnPre);
           return succ;
        }

        private bool SendToLocalUser(Message block, string destUserID, bool requireDelivery, ActionTypeOnChannelIsBusy actionOnBusy)
        {
            IPEndPoint connectedPoint = userManager.U9vGuqIVQct(destUserID); //destUserID is either user id or Route object. may return null.
            if (connectedPoint == null)
            {
                return false;
            }
            // The endpoint found above is the send target, used with the caller's delivery and
            // busy settings.
            bool succ = ((Channels3.IChannel)channelListener).SendMessage(requireDelivery, block, connectedPoint, actionOnBusy);
            return succ;
        }

        /// <summary>
        /// 向多个用户发送相同的信息. 目标用户可能属于不同的服务器。
        /// </summary>
       public void SendToUsers(String applicationID, Message block, IEnumerable<String> destList,
            bool requireDelivery, ActionTypeOnChannelIsBusy actionOnBusy)
        {
            // Null and empty lists return silently. A List<string> is used as is, and any other
            // sequence is copied once so that Count and indexing work.
            if (destList == null)
            {
                return;
            }
            System.Collections.Generic.List<string> list = destList as System.Collections.Generic.List<string>;
            if (list == null)
            {
                list = new System.Collections.Generic.List<string>(destList);
            }
            if (list.Count == 0)
            {
                return;
            }
            // One destination goes through SendToUser as type 0. Three IDs, for example, become
            // one type-1 message whose contract holds the whole list, and the receiving side fans
            // it out in HandleInformation.
            if (list.Count == 1)
            {
                SendToUser(applicationID, block, list[0], requireDelivery, actionOnBusy);
                return;
            }

            TransferedMessageContract2 dataContract = new TransferedMessageContract2(block.ToBytes(), list, requireDelivery, actionOnBusy);
            channel.GetChannelManager().Send((string)null, 1, Serializer.GetInstance().Serialize<TransferedMessageContract2>(dataContract), true, actionOnBusy);
        }

        /// <summary>
        /// 向指定的用户id发送信息. 目标用户可能属于不同的服务器。
        /// </summary>
       public bool SendToUser(string applicationID, Message block, string destUserID,
            bool requireDelivery, ActionTypeOnChannelIsBusy actionOnBusy)
        {
            // The type-0 contract holds the serialized message, one destination and the delivery
            // settings; the receiving side dispatches it in HandleInformation.
            TransferedMessageContract dataContract = new TransferedMessageContract(block.ToBytes(), destUserID, requireDelivery, actionOnBusy);
            bool result = channel.GetChannelManager().Send((string)null, 0, Serializer.GetInstance().Serialize<TransferedMessageContract>(dataContract), true, actionOnBusy);
            return result;
        }
        public bool SendDependentMessage(string applicationID, Message block, string destUserID,
            string token4RecordPosting, int discardPostingCount, bool dependOnPre)
        {
            // Type 2 is sent with ActionTypeOnChannelIsBusy.Continue whatever the caller wants.
            TransferedDependentMessageContract dmc = new TransferedDependentMessageContract(block.ToBytes(), destUserID, token4RecordPosting, discardPostingCount, dependOnPre);
            bool result = channel.GetChannelManager().Send((string)null, 2, Serializer.GetInstance().Serialize<TransferedDependentMessageContract>(dmc), true, ActionTypeOnChannelIsBusy.Continue);
            return result;
        }


        /// <summary>
        /// 向所有与本Access Server连接的客户端发送信息
        /// </summary>
        public bool SendSimpleRequest(string applicationID, Message block)
        {
            // Type 3 sends the raw message bytes with no contract around them, and
            // HandleInformation decodes type 3 through the channel's LogSink.
            return channel.GetChannelManager().Send((string)null, 3, block.ToBytes(), true, ActionTypeOnChannelIsBusy.Continue);

        }
        /// <summary>
        ///  把text信息发送给logon server, logon server 会立刻发送给Manager Window(group powermanagement)。
        /// </summary>
        public void SendTextMessage(string text)
        {
            // The text passes through textSink.RemoveReservedName and is then sent as UTF-8 under
            // type 13, the type that HandleInformation also routes to textSink.
            textSink.RemoveReservedName(text);
            channel.GetChannelManager().Send((string)null, 13, Encoding.UTF8.GetBytes(text), true, ActionTypeOnChannelIsBusy.Continue);
        }
        /// <summary>
        /// 通知登陆服务器(LogonServer)进行一些特定的行为，如， 发送流量信息到log, backup log文件，重新加载配置文件等。
        /// </summary>
        public bool SendInformation(string applicationID, int informationType, byte[] info)
        {
            Information2ServerContract contact = new Information2ServerContract();
            contact.InformationType = informationType;
            contact.Info = info;
            byte[] serializedContent = Serializer.GetInstance().Serialize<Information2ServerContract>(contact);
            // Type 123 is the type that HandleInformation passes to
            // informationHandler.HandleInformation.
            channel.GetChannelManager().Send(applicationID, 123, serializedContent, true, ActionTypeOnChannelIsBusy.Continue);
            return true; //这里总返回true
        }
        /// <summary>
        /// 向登陆服务器询问一些信息。
        /// </summary>
        public string RequestText(string queryStr) 
        {
            byte[] infoBuff = Encoding.UTF8.GetBytes(queryStr);
            // Query type 116 waits for a reply. A null reply gives null; otherwise the bytes are
            // read back as UTF-8.
            byte[] receivedInfo = channel.GetChannelManager().Query(116, infoBuff);
            if (receivedInfo == null)
            {
                return null;
            }
            String receivedStr = Encoding.UTF8.GetString(receivedInfo);
            return receivedStr;
        }

        private void OnUserTagChanged(String userID, byte[] tag)
        {
            userClient.UpdateUserTag(userID, tag);
        }

        private void OnUserAddressChanged(string originalUserID, P2PAddress address)
        {
            userClient.UpdateUserAddress(originalUserID, address);
        }
        #endregion

        /// <summary>
        /// Each pass sends a type-12 PerformanceContract carrying userManager.UserCount while
        /// connected, then sleeps reconnectIntervalSeconds seconds; a value of 30, for example,
        /// gives 30000 ms. An exception is logged and followed by the same sleep, so the loop keeps
        /// going. closed is checked only between passes, so after Shutdown the loop can still
        /// finish its current sleep before logging its exit.
        /// </summary>
        private void KeepAliveLoop()
        {
            while (!closed)
            {
                try
                {
                    if (channel.Connected)
                    {
                        PerformanceContract performaceContract = new PerformanceContract(0, 0, userManager.UserCount);
                        channel.GetChannelManager().Send(12, Serializer.GetInstance().Serialize<PerformanceContract>(performaceContract));
                        lastKeepAliveTime = DateTime.Now;
                    }
                    System.Threading.Thread.Sleep(reconnectIntervalSeconds * 1000);
                }
                catch (Exception ex)
                {
                    logger.Log(ex, ResourceStringDecoder.DecodeResourceString(21954), ErrorLevel.Standard);
                    System.Threading.Thread.Sleep(reconnectIntervalSeconds * 1000);
                }
            }
            logger.LogWithTime(ResourceStringDecoder.DecodeResourceString(22112));
        }

        private void OnSomeOneDisconnected(UserData user, ConnectionContext reason)
        {
            // Disconnects with reason Expire are not reported to userClient; any other reason
            // disconnects the user ID there.
            if (reason == ConnectionContext.Expire)
            {
                return;
            }
            userClient.DisconnectUser(user.UserID);
        }

        private void OnSomeOneConnected(UserData user)
        {
            // Each new local user is passed to userClient through the same-named method that
            // OnRelogonCompleted uses for the whole user list.
            userClient.wyHGqWCgGHw(user);
        }

        public void Shutdown()
        {
            // Any exception is swallowed. Close runs even if UnregisterServer throws.
            try
            {
                // closed is set first so that KeepAliveLoop stops sending on its next pass even if
                // unregistering fails.
                this.closed = true;
                try
                {
                    userClient.UnregisterServer(serverConfig.ServerID);
                }
                finally
                {
                    channel.Close();
                }
            }
            catch
            {

            }
        }
    }
}
