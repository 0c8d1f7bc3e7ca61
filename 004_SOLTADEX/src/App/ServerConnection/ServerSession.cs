/*
 * Connects this application server to a remote messaging server and carries traffic between them
 * in both directions. The setters supply the user directory, configuration, handlers, sender and
 * notifier, and ConnectToServer needs those to be set first. It hooks directory events, logs on,
 * registers this server through the user service proxy and checks that the remote side's message
 * limits match local constants. Transmit, Forward, PublishNotice and SendInformation wrap data in
 * serialized contracts tagged with numeric type codes. HandleInformation and HandleQuery decode
 * those same codes when they arrive. While the session is open, a background loop reports the
 * local user count, and Shutdown stops that loop and unregisters.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ESBasic;
using ESBasic.Loggers;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Platform.Core;
using SOLTADEX.Communication.Plus.Application.Basic;
using App.Messaging;
using BuildInfo;
using InformationHandling;
using Localization;
using Network.Handlers;
using PropertySerialization;
using RoomQueries;
using Transmission;
using Transport;
using UserClient;

namespace App.ServerConnection
{
    internal class ServerSession : IConnectionHost, ITransmitter
    {
        /// <summary>
        /// Set in ConnectToServer; only information code 121 uses it, to broadcast text to the
        /// host's users.
        /// </summary>
        private ChatHost chatHost;

        private MessagingClient messagingClient;

        private UserServiceProxy userServiceProxy;

        private IUserManager userDirectory;

        private ServerConfiguration serverConfiguration;

        private IInformationHandler informationHandler;

        /// <summary>
        /// Despite its name, this is the period in seconds of the performance report loop. A value
        /// of 0 or less means ConnectToServer never starts that loop.
        /// </summary>
        private int reconnectIntervalSeconds;

        /// <summary>
        /// SendMessage casts this to IChannelHandler, so the object supplied here must implement
        /// that interface as well.
        /// </summary>
        private IMessageHandler messageSender;

        protected IAgileLogger logger;

        private IRoomQuery listResolver;

        private IClientNotifier clientNotifier;

        /// <summary>
        /// Set by Shutdown. ReportPerformance checks it at the top of each pass and exits when it
        /// becomes true.
        /// </summary>
        private bool closed;

        private DateTime lastReportTime;

        public ClientBase GetCommunicationClient()
        {
            return messagingClient;
        }

        public IUserManager GetUserManager()
        {
            return userServiceProxy;
        }

        public void SetUserDirectory(IUserManager value)
        {
            userDirectory = value;
        }

        public void SetServerConfiguration(ServerConfiguration value)
        {
            serverConfiguration = value;
        }

        public void SetInformationHandler(IInformationHandler value)
        {
            // A null argument is replaced by a new MessageHandler, so once this setter has run,
            // codes 120, 122 and 123 always find a handler.
            informationHandler = value ?? new MessageHandler();
        }

        public int GetReconnectIntervalSeconds()
        {
            return reconnectIntervalSeconds;
        }

        public void SetReconnectIntervalSeconds(int value)
        {
            reconnectIntervalSeconds = value;
        }

        public void SetMessageSender(IMessageHandler value)
        {
            messageSender = value;
        }

        public IAgileLogger GetLogger()
        {
            return logger;
        }

        public void SetLogger(IAgileLogger value)
        {
            // A null argument keeps the existing logger instead of clearing it.
            if (value != null)
            {
                logger = value;
            }
        }

        public void SetListResolver(IRoomQuery value)
        {
            listResolver = value;
        }

        public void SetClientNotifier(IClientNotifier value)
        {
            clientNotifier = value;
        }

        public IClientNotifier GetClientNotifier()
        {
            return clientNotifier;
        }

        /// <summary>
        /// Requires the user directory, configuration and message sender to be set beforehand,
        /// because they are used here or by the event handlers hooked here. It throws when logon
        /// fails, and also when the remote limits for message length or header tag differ from the
        /// local ones.
        /// </summary>
        public void ConnectToServer(string filterKey, int filterSalt, ChatHost host)
        {
            chatHost = host;
            // The directory events are hooked before logon, so users who connect or change address
            // or tag later are pushed to the user service proxy through the handlers below.
            userDirectory.SomeOneConnected += OnUserConnected;
            userDirectory.SomeOneDisconnected += OnUserDisconnected;
            userDirectory.RegisterAddressChangedHandler(OnUserAddressChanged);
            userDirectory.RegisterTagChangedHandler(OnUserTagChanged);
            if (reconnectIntervalSeconds > 0)
            {
                Task.Run(() => ReportPerformance());
            }

            // With auto-reconnect on, a dropped link is reported through ConnectionInterrupted,
            // and OnRelogonCompleted runs after a new logon.
            messagingClient.AutoReconnect = true;
            messagingClient.Advanced.SetTimeoutSeconds(60);
            messagingClient.ConnectionInterrupted += OnConnectionInterrupted;
            messagingClient.RelogonCompleted += OnRelogonCompleted;
            LogonResponse logonResponse = messagingClient.Initialize(serverConfiguration.ServerID.ToString(), "", filterKey, filterSalt, this);
            // HadLoggedOn gets its own message, formatted with this server's ID. Any other failure
            // appends the LogonResult name to a general message.
            if (logonResponse.LogonResult != LogonResult.Success)
            {
                if (logonResponse.LogonResult == LogonResult.HadLoggedOn)
                {
                    throw new Exception(string.Format(ResourceCipher.ReadEmbeddedString(21510), serverConfiguration.ServerID));
                }

                throw new Exception(ResourceCipher.ReadEmbeddedString(21572) + logonResponse.LogonResult.ToString());
            }

            // The proxy can only talk to the remote side once it has the logged-on client as its
            // channel, so this must come after a successful Initialize.
            userServiceProxy.SetChannel(messagingClient);
            ApplicationServerInfo serverInfo = new ApplicationServerInfo(serverConfiguration);
            userServiceProxy.RegisterServer(serverInfo);
            // Both checks below compare remote settings with local constants. A mismatch throws,
            // after the server has already been registered.
            AcmsBaseInfo baseInfo = userServiceProxy.GetAcmsBaseInfo();
            if (baseInfo.MaxLengthOfMessage != SOLTADEX.GlobalUtil.MaxLengthOfMessage)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(21648));
            }

            if (baseInfo.MessageHeaderLen != AcmsDefaults.BuildTag)
            {
                throw new Exception(ResourceCipher.ReadEmbeddedString(21764));
            }
        }

        /// <summary>
        /// Failed relogons are ignored. After a successful one, it registers again using the
        /// address of the new local endpoint. It then sends the directory's full online user list,
        /// so the proxy gets every current user again rather than only later changes.
        /// </summary>
        private void OnRelogonCompleted(LogonResponse logonResponse)
        {
            if (logonResponse.LogonResult != LogonResult.Success)
            {
                return;
            }

            logger.LogWithTime(ResourceCipher.ReadEmbeddedString(21878));
            ApplicationServerInfo serverInfo = new ApplicationServerInfo(serverConfiguration);
            serverInfo.IP = messagingClient.GetSessionManager().GetLocalEndPoint().Address.ToString();
            userServiceProxy.RegisterServer(serverInfo);
            List<UserData> list = userDirectory.GetOnlineUsers();
            userServiceProxy.UpdateUsers(list);
        }

        private void OnConnectionInterrupted()
        {
            logger.LogWithTime(ResourceCipher.ReadEmbeddedString(21916));
        }

        /// <summary>
        /// Each case here handles a type code that some node sends with GetChannelManager().Send.
        /// For example, codes 0, 1, 2, 3 and 13 come from Transmit, Forward and PublishNotice.
        /// Any code not listed is ignored.
        /// </summary>
        public void HandleInformation(string userID, int informationType, byte[] info)
        {
            switch (informationType)
            {
                case 0:
                    {
                        // Cases 0 through 2 share one decoding pattern. The contract's Msg bytes
                        // are parsed into a header at offset 0. A DataBuffer is then built over
                        // the same bytes, using the header's valid data length and private length.
                        // Delivery always passes isTcp as true.
                        TransferedMessageContract transferedMessageContract = Serializer.GetInstance().Deserialize<TransferedMessageContract>(info, 0);
                        BeaconMessageType messageHeader = BeaconMessageType.Parse(transferedMessageContract.Msg, 0);
                        DataBuffer dataBuffer = new DataBuffer(transferedMessageContract.Msg, messageHeader.GetDataValidLen(), messageHeader.GetPrivateLen());
                        MessageBuffer receivedMessage = new MessageBuffer(messageHeader, dataBuffer, null);
                        SendMessage(receivedMessage, transferedMessageContract.DestUserID, true, transferedMessageContract.Action);
                        break;
                    }
                case 1:
                    {
                        TransferedMessageContract2 transferedMessageContract2 = Serializer.GetInstance().Deserialize<TransferedMessageContract2>(info, 0);
                        BeaconMessageType messageHeader = BeaconMessageType.Parse(transferedMessageContract2.Msg, 0);
                        DataBuffer dataBuffer = new DataBuffer(transferedMessageContract2.Msg, messageHeader.GetDataValidLen(), messageHeader.GetPrivateLen());
                        MessageBuffer receivedMessage = new MessageBuffer(messageHeader, dataBuffer, null);
                        // Code 1 carries one message for many users, so the message is rebuilt
                        // once and sent to each listed ID in turn. IDs the directory cannot
                        // resolve are skipped by SendMessage.
                        foreach (string current in transferedMessageContract2.DestUserIDList)
                        {
                            SendMessage(receivedMessage, current, true, transferedMessageContract2.Action);
                        }

                        break;
                    }
                case 2:
                    {
                        TransferedDependentMessageContract transferedDependentMessageContract = Serializer.GetInstance().Deserialize<TransferedDependentMessageContract>(info, 0);
                        BeaconMessageType messageHeader = BeaconMessageType.Parse(transferedDependentMessageContract.Msg, 0);
                        DataBuffer dataBuffer = new DataBuffer(transferedDependentMessageContract.Msg, messageHeader.GetDataValidLen(), messageHeader.GetPrivateLen());
                        MessageBuffer receivedMessage = new MessageBuffer(messageHeader, dataBuffer, null);
                        DeliverDependentMessage(receivedMessage, transferedDependentMessageContract.DestUserID, true, transferedDependentMessageContract.Token4RecordPosting, transferedDependentMessageContract.DiscardPostingCount, transferedDependentMessageContract.DependOnPre);
                        break;
                    }
                case 3:
                    {
                        Message message = messagingClient.GetSettings().ParseMessage(info, 0);
                        // The sender may refuse a forwarded message by returning null, in which
                        // case it is dropped without dispatch.
                        Message prepared = messageSender.PrepareMessage(message);
                        if (prepared != null)
                        {
                            messageSender.DispatchMessage(prepared);
                        }

                        break;
                    }
                case 13:
                    {
                        string notice = Encoding.UTF8.GetString(info);
                        clientNotifier.Notify(notice);
                        break;
                    }
                case 127:
                    {
                        UserServerContract userServerContract = Serializer.GetInstance().Deserialize<UserServerContract>(info, 0);
                        userServiceProxy.RaiseUserConnected(userServerContract.UserID, userServerContract.ServerID);
                        break;
                    }
                case 128:
                    {
                        UserServerContract userServerContract = Serializer.GetInstance().Deserialize<UserServerContract>(info, 0);
                        userServiceProxy.RaiseUserDisconnected(userServerContract.UserID, userServerContract.ServerID);
                        break;
                    }
                case 120:
                    {
                        Information2ServerContract information2ServerContract = Serializer.GetInstance().Deserialize<Information2ServerContract>(info, 0);
                        // Code 120 goes to ForwardInformation and code 123 to HandleInformation.
                        // Both unwrap an inner type and payload from the same contract shape.
                        informationHandler.ForwardInformation(userID, information2ServerContract.InformationType, information2ServerContract.Info);
                        break;
                    }
                case 121:
                    {
                        string text = Encoding.UTF8.GetString(info);
                        chatHost.GetBroadcaster().Broadcast(text);
                        break;
                    }
                case 123:
                    {
                        Information2ServerContract information2ServerContract = Serializer.GetInstance().Deserialize<Information2ServerContract>(info, 0);
                        informationHandler.HandleInformation(userID, information2ServerContract.InformationType, information2ServerContract.Info);
                        break;
                    }
                case 124:
                    {
                        UserTagContract userTagContract = Serializer.GetInstance().Deserialize<UserTagContract>(info, 0);
                        UserData uData = userDirectory.GetUserData(userTagContract.UserID);
                        // Tag updates for users the local directory does not know are ignored.
                        if (uData != null)
                        {
                            uData.SetTag(userTagContract.Tag);
                        }

                        break;
                    }
                case 125:
                    {
                        UserServerContract userServerContract = Serializer.GetInstance().Deserialize<UserServerContract>(info, 0);
                        userDirectory.KickOut(userServerContract.UserID, userServerContract.ServerID);
                        break;
                    }
            }
        }

        /// <summary>
        /// Answers synchronous queries. Code 122 unwraps an inner query for the information
        /// handler. Code 126 treats the payload as a UTF-8 room ID and returns the serialized
        /// member list from the room resolver. Every other code returns null.
        /// </summary>
        public byte[] HandleQuery(string userID, int informationType, byte[] info)
        {
            if (informationType == 122)
            {
                Information2ServerContract information2ServerContract = Serializer.GetInstance().Deserialize<Information2ServerContract>(info, 0);
                byte[] result = informationHandler.HandleQuery(userID, information2ServerContract.InformationType, information2ServerContract.Info);
                return result;
            }

            if (informationType == 126)
            {
                string roomID = Encoding.UTF8.GetString(info);
                List<string> list = listResolver.GetRoomMembers(roomID);
                return Serializer.GetInstance().Serialize<List<string>>(list);
            }

            return null;
        }

        /// <summary>
        /// Looks up the address only to check that the user is reachable here; a null address
        /// returns false without sending. The session ID and message ID come from the contract's
        /// Token4RecordPosting and DiscardPostingCount fields.
        /// </summary>
        private bool DeliverDependentMessage(Message message, string userID, bool isTcp, string sessionID, int msgID, bool dependOnPre)
        {
            IPEndPoint destIP = userDirectory.GetUserAddress(userID);
            if (destIP == null)
            {
                return false;
            }

            return messageSender.SendDependentMessage(message, userID, sessionID, msgID, dependOnPre);
        }

        /// <summary>
        /// Returns false when the directory has no address for the user, otherwise whatever the
        /// channel handler reports for the send.
        /// </summary>
        private bool SendMessage(Message message, string userID, bool isTcp, ActionTypeOnChannelIsBusy action)
        {
            IPEndPoint destIP = userDirectory.GetUserAddress(userID);
            if (destIP == null)
            {
                return false;
            }

            return ((IChannelHandler)messageSender).SendMessage(isTcp, message, destIP, action);
        }

        public void Transmit(string sourceUserID, Message message, IEnumerable<string> targetUserIDs, bool isTcp, ActionTypeOnChannelIsBusy action)
        {
            if (targetUserIDs == null)
            {
                return;
            }

            // A List<string> argument is used directly. Any other sequence is enumerated once into
            // a new list, so a lazy sequence is not evaluated twice.
            List<string> list = targetUserIDs as List<string>;
            if (list == null)
            {
                list = new List<string>(targetUserIDs);
            }

            if (list.Count == 0)
            {
                return;
            }

            // A single target goes out as code 0 through the single-user overload. For example,
            // ["a"] is sent as code 0, while ["a","b"] is sent as one code 1 contract that the
            // receiver fans out.
            if (list.Count == 1)
            {
                Transmit(sourceUserID, message, list[0], isTcp, action);
                return;
            }

            TransferedMessageContract2 transferedMessageContract2 = new TransferedMessageContract2(message.ToBytes(), list, isTcp, action);
            messagingClient.GetChannelManager().Send(null, 1, Serializer.GetInstance().Serialize<TransferedMessageContract2>(transferedMessageContract2), true, action);
        }

        public bool Transmit(string sourceUserID, Message message, string targetUserID, bool isTcp, ActionTypeOnChannelIsBusy action)
        {
            TransferedMessageContract transferedMessageContract = new TransferedMessageContract(message.ToBytes(), targetUserID, isTcp, action);
            return messagingClient.GetChannelManager().Send(null, 0, Serializer.GetInstance().Serialize<TransferedMessageContract>(transferedMessageContract), true, action);
        }

        public bool Transmit(string sourceUserID, Message message, string targetUserID, string sessionID, int msgID, bool dependOnPre)
        {
            TransferedDependentMessageContract transferedDependentMessageContract = new TransferedDependentMessageContract(message.ToBytes(), targetUserID, sessionID, msgID, dependOnPre);
            // Dependent messages always use Continue as the busy-channel action, whatever the
            // caller would prefer.
            return messagingClient.GetChannelManager().Send(null, 2, Serializer.GetInstance().Serialize<TransferedDependentMessageContract>(transferedDependentMessageContract), true, ActionTypeOnChannelIsBusy.Continue);
        }

        public bool Forward(string sourceUserID, Message message)
        {
            // The message bytes are sent raw, without a contract wrapper, and case 3 parses them
            // back with the client settings.
            return messagingClient.GetChannelManager().Send(null, 3, message.ToBytes(), true, ActionTypeOnChannelIsBusy.Continue);
        }

        public void PublishNotice(string notice)
        {
            // Local clients are notified directly, and the notice is also sent as code 13, which a
            // receiving session passes to its own client notifier.
            clientNotifier.Notify(notice);
            messagingClient.GetChannelManager().Send(null, 13, Encoding.UTF8.GetBytes(notice), true, ActionTypeOnChannelIsBusy.Continue);
        }

        public bool SendInformation(string userID, int informationType, byte[] info)
        {
            Information2ServerContract information2ServerContract = new Information2ServerContract();
            information2ServerContract.InformationType = informationType;
            information2ServerContract.Info = info;
            byte[] data = Serializer.GetInstance().Serialize<Information2ServerContract>(information2ServerContract);
            messagingClient.GetChannelManager().Send(userID, 123, data, true, ActionTypeOnChannelIsBusy.Continue);
            // The result of Send is not checked, so this always returns true.
            return true;
        }

        public string ExchangeText(string text)
        {
            byte[] array = Encoding.UTF8.GetBytes(text);
            // Code 116 is a round-trip query. A null reply is passed on as null, and anything else
            // is decoded as UTF-8.
            array = messagingClient.GetChannelManager().Query(116, array);
            if (array == null)
            {
                return null;
            }

            return Encoding.UTF8.GetString(array);
        }

        private void OnUserTagChanged(string userID, byte[] tag)
        {
            userServiceProxy.SetUserTag(userID, tag);
        }

        private void OnUserAddressChanged(string userID, P2PAddress address)
        {
            userServiceProxy.SetUserAddress(userID, address);
        }

        /// <summary>
        /// Runs on a pool thread until closed is set. Each pass sends code 12 with the directory's
        /// user count and two zero values, but only while the client is connected. It then sleeps
        /// for the interval, so with 30 it waits 30000 ms. An exception is logged and followed by
        /// the same sleep, so the loop keeps going.
        /// </summary>
        private void ReportPerformance()
        {
            while (!closed)
            {
                try
                {
                    if (messagingClient.Connected)
                    {
                        messagingClient.GetChannelManager().Send(12, Serializer.GetInstance().Serialize<PerformanceContract>(new PerformanceContract(0f, 0f, userDirectory.UserCount)));
                        lastReportTime = DateTime.Now;
                    }

                    Thread.Sleep(reconnectIntervalSeconds * 1000);
                }
                catch (Exception err)
                {
                    logger.Log(err, ResourceCipher.ReadEmbeddedString(21954), ErrorLevel.Standard);
                    Thread.Sleep(reconnectIntervalSeconds * 1000);
                }
            }

            logger.LogWithTime(ResourceCipher.ReadEmbeddedString(22112));
        }

        private void OnUserDisconnected(UserData userData, DisconnectReason reason)
        {
            // Users removed with the Kick reason produce no notice; every other disconnect reason
            // sends one for that user ID.
            if (reason != DisconnectReason.Kick)
            {
                userServiceProxy.SendNotice(userData.UserID);
            }
        }

        private void OnUserConnected(UserData userData)
        {
            userServiceProxy.UpdateUser(userData);
        }

        /// <summary>
        /// Any error during shutdown is swallowed, and closing the client still runs even if
        /// unregistering throws.
        /// </summary>
        public void Shutdown()
        {
            try
            {
                // closed is set before the unregister call, so the report loop stops even if
                // unregistering throws.
                closed = true;
                userServiceProxy.UnregisterServer(serverConfiguration.ServerID);
            }
            catch
            {
            }

            try
            {
                messagingClient.Close();
            }
            catch
            {
            }
        }
    }
}
