/*
 * Wraps a chat engine as a multimedia server and exposes it through IMultimediaServer. The
 * constructor sets up the engine and registers a composite host that routes traffic to the
 * chat-session, courseware-transfer and paint handlers. It then initializes those handlers with
 * parts of the engine they need, such as the room manager, the protocol handler and the connection
 * info. Events from the handlers and the connection info are re-raised as this class's public
 * events. The send methods serialize contracts and pass them to the engine's protocol handler.
 * Close shuts the engine down and then disposes the chat handler.
 */
using System.Collections.Generic;
using ESBasic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Contracts;
using SOLTADEX.Paint;
using SOLTADEX.Passive.ShortMessages;
using SOLTADEX.Server;
using SOLTADEX.Server.ExDeviceInput;
using Messaging;

namespace App.MultimediaServer
{
    using PaintCache;
    using Soltadex.Server.Chat;
    using CoursewareTransfer.Client;
    using App.Devices;
    using PropertySerialization;

    internal class MultimediaServer2 : IMultimediaServer
    {
        /// <summary>
        /// Holds a new SOLTADEXConfiguration; its Configuration is handed to the chat session
        /// handler during construction.
        /// </summary>
        ServerConfigStore configStore;
        ChatSessionHandler chatSessionHandler;
        /// <summary>
        /// Built after the engine is initialized, because it needs the broadcaster taken from the
        /// room manager.
        /// </summary>
        WorkManager workManager;
        CoursewareTransferHandler coursewareTransferHandler;
        /// <summary>
        /// The same object as the engine built in the constructor, kept under the ChatHost type for
        /// all later calls.
        /// </summary>
        ChatHost chatHost;
        SOLTADEXInfoTypes infoTypes;
        SOLTADEX.Paint.WBBroadcastTypes broadcastTypes;

        /// <summary>
        /// Builds the engine and the application handlers over it and starts listening on the port.
        /// Application handlers are ready before the first client is let in.
        /// </summary>
        internal MultimediaServer2(bool appRunningInWindows, WssOption wssOption, string currentServerID, string acmsIP, int acmsPort, int port, IUserVerifier userVerifier, bool securityLogEnabled, ESBasic.Loggers.IAgileLogger logger)
        {
            this.configStore = new ServerConfigStore(new SOLTADEX.SOLTADEXConfiguration());
            this.infoTypes = new SOLTADEXInfoTypes();
            this.broadcastTypes = new SOLTADEX.Paint.WBBroadcastTypes();
            // One index is shared by the engine's ChatAdapter credential and the chat session
            // handler, so both work over the same relations.
            App.Relations.RelationIndex relationIndex = new App.Relations.RelationIndex();

            ClientNetwork.ChatClient engine = new ClientNetwork.ChatClient();
            engine.SetLogger(logger);
            engine.SecurityLogEnabled = securityLogEnabled;
            engine.SetActiveCredential(new Chat.Delivery.ChatAdapter(engine.GetRoomManager(), relationIndex));
            // With no wssOption the engine gets no proxy settings and encryption is not switched
            // on; otherwise the certificate and SSL protocols come from the option.
            if (wssOption != null)
            {
                engine.SetProxySettings(new SecuritySettings(wssOption.X509Certificate2, wssOption.SslProtocols, false));
                engine.SetUseEncryption(true);
            }
            this.chatHost = engine;

            this.chatSessionHandler = new ChatSessionHandler();
            this.coursewareTransferHandler = new CoursewareTransferHandler();
            this.coursewareTransferHandler.TransferTypes = new SOLTADEX.CoursewareTransfer.CoursewareTransferTypes();
            // The default courseware folder sits under the application base directory;
            // CoursewaresRootPath can replace it at any time.
            this.coursewareTransferHandler.LocalDirectory = System.IO.Path.Combine(System.AppContext.BaseDirectory, "Coursewares");
            PaintRelay.PaintSessionHandler paintSessionHandler = new PaintRelay.PaintSessionHandler();
            App.Authentication.UserVerifierAdapter basicHandler = new App.Authentication.UserVerifierAdapter();
            basicHandler.Initialize(userVerifier, null, logger);
            // The three handlers are created first so the composite host can hold them, but they
            // are initialized only after this call, because their setup takes the engine's room
            // manager, protocol handler and connection info.
            engine.Initialize(port, new InformationHandling.CompositeConnectionHost(this.chatSessionHandler, this.coursewareTransferHandler, paintSessionHandler), basicHandler);
            // Hooked before the chat groups hook the same events, so a user who leaves is reported while
            // still a member of the rooms the application keeps state for.
            this.chatHost.GetConnectionInfo().SomeOneConnected += this.OnUserConnected;
            this.chatHost.GetConnectionInfo().SomeOneDisconnected += this.OnUserDisconnected;

            this.chatSessionHandler.Initialize(this.chatHost, this.infoTypes, this.configStore.Configuration, relationIndex, this.chatHost.GetRoomManager(), logger);
            this.coursewareTransferHandler.BindSession(this.chatHost);
            // The `as` cast yields null if the room manager is not a Broadcaster; that value is
            // passed on to both WorkManager and the paint handler.
            Broadcasting.Broadcaster broadcaster = this.chatHost.GetRoomManager() as Broadcasting.Broadcaster;
            this.workManager = new WorkManager(System.Drawing.Size.Empty, this.infoTypes, broadcaster, this.broadcastTypes, this.coursewareTransferHandler);
            // Must follow WorkManager's creation, since the paint handler receives that instance.
            paintSessionHandler.Init(this.infoTypes.GetWhiteboardWork, this.broadcastTypes, this.workManager, broadcaster, this.chatHost.GetProtocolHandler());

            // Subscribed only after handler initialization, so anything these events raise before
            // this point is not forwarded.
            this.chatSessionHandler.CustomMessageReceived += this.OnCustomizedMessageReceived;
            this.chatSessionHandler.ChatGroupJoined += this.OnSomeoneJoinChatGroup;
            this.chatSessionHandler.ChatGroupExited += this.OnSomeoneQuitChatGroup;
            this.chatSessionHandler.FrameDiscarded += this.OnFrameDiscarded;
            this.chatSessionHandler.InformationReceived += this.OnWebrtcMessageReceived;
            // Registers OnPostFailed with the protocol handler; it receives an Envelope, which is
            // checked for audio messages.
            this.chatHost.GetProtocolHandler().AddRelayHandler(this.OnPostFailed);
        }

        internal ChatHost GetMediaHost() => chatHost;

        internal SOLTADEXInfoTypes GetInfoTypes() => infoTypes;

        internal SOLTADEX.Paint.WBBroadcastTypes GetBroadcastTypes() => broadcastTypes;

        public ServerAdvancedOptions Advanced { get { return ServerAdvancedOptions.Singleton; } }

        public string CoursewaresRootPath {
            get { return coursewareTransferHandler.LocalDirectory; }
            set { coursewareTransferHandler.LocalDirectory = value; }
        }
        public IGuestFilter GuestFilter {
            get { return chatSessionHandler.GuestFilter; }
            set { chatSessionHandler.GuestFilter = value; }
        }
        /// <summary>
        /// Always reports true, and assignments have no effect.
        /// </summary>
        public bool AgileChannelBusyGuesserEnabled{
            get { return true; }
            set  {  }
        }

        public event CbGeneric<string, int, byte[]> WebrtcMessageReceived;
        /// <summary>
        /// Forwards the arguments unchanged; the null-conditional call does nothing when there are
        /// no subscribers.
        /// </summary>
        void OnWebrtcMessageReceived(string sourceUserID, int informationType, byte[] message)
        {
            WebrtcMessageReceived?.Invoke(sourceUserID, informationType, message);
        }
        public event CbGeneric<string, int, byte[], string> CustomizedMessageReceived;

        /// <summary>
        /// The delegate is copied to a local before the check, so an unsubscribe between the check
        /// and the call cannot cause a null invocation. The loop body runs at most once because of
        /// the return, so it acts as an if.
        /// </summary>
        void OnCustomizedMessageReceived(string sourceUserID, int msgType, byte[] msg, string tag)
        {
            CbGeneric<string, int, byte[], string> handler = CustomizedMessageReceived;
            while (handler != null)
            {
                handler(sourceUserID, msgType, msg, tag); return;
            }
        }

        public event CbGeneric<string, string, AudioMessage> AudioMessagePostFailed;
        public event CbGeneric<SOLTADEX.MultimediaDeviceType, string, string> FrameDiscarded;
        public event CbGeneric<SOLTADEX.Contracts.ChatType, string, string> SomeoneJoinChatGroup;
        public event CbGeneric<SOLTADEX.Contracts.ChatType, string, string> SomeoneQuitChatGroup;

        /// <summary>
        /// Same single-pass forwarding pattern as OnCustomizedMessageReceived.
        /// </summary>
        void OnSomeoneQuitChatGroup(SOLTADEX.Contracts.ChatType chatType, string userID, string groupID)
        {
            CbGeneric<SOLTADEX.Contracts.ChatType, string, string> handler = SomeoneQuitChatGroup;
            while (handler != null)
            {
                handler(chatType, userID, groupID); return;
            }

        }
        void OnSomeoneJoinChatGroup(SOLTADEX.Contracts.ChatType chatType, string userID, string groupID)
        {
            CbGeneric<SOLTADEX.Contracts.ChatType, string, string> handler = SomeoneJoinChatGroup;
            while (handler != null)
            {
                handler(chatType, userID, groupID); return;
            }

        }
        /// <summary>
        /// Same single-pass forwarding pattern; no subscriber means the discard goes unreported.
        /// </summary>
        void OnFrameDiscarded(SOLTADEX.MultimediaDeviceType deviceType, string ownerID, string destUserID)
        {
            CbGeneric<SOLTADEX.MultimediaDeviceType, string, string> handler = FrameDiscarded;
            while (handler != null)
            {
                handler(deviceType, ownerID, destUserID); return;
            }
        }

        /// <summary>
        /// Acts only when GetRetryCount() equals infoTypes.AudioMessage and someone subscribes. The
        /// payload is deserialized from offset 0, and subscribers get the destination ID, the label
        /// and the AudioMessage.
        /// </summary>
        void OnPostFailed(Envelope envelope)
        {
            if (envelope.GetRetryCount() == infoTypes.AudioMessage && AudioMessagePostFailed != null)
            {
                AudioMessage output = (Serializer.GetInstance().Deserialize<AudioMessage>(envelope.GetPayload(), 0));
                AudioMessagePostFailed(envelope.DestID, envelope.GetLabel(), output);
            }
        }

        /// <summary>
        /// The message is serialized and sent as a blob under infoTypes.AudioMessage; 10240 is
        /// passed unchanged to SendBlob.
        /// </summary>
        public void SendAudioMessage(string receivedUserID, AudioMessage message)
        {
            byte[] b = Serializer.GetInstance().Serialize<AudioMessage>(message);
            chatHost.GetProtocolHandler().SendBlob(receivedUserID, infoTypes.AudioMessage, b, 10240);
        }
        /// <summary>
        /// The loop runs exactly once because of the break. Type, bytes and tag are packed into one
        /// contract, which is serialized and sent under infoTypes.CumtomMessage.
        /// </summary>
        public void SendCustomizedMessage(string receivedUserID, int msgType, byte[] msg, string tag)
        {
            while(true)
            {
                CumtomMessageContract output = new CumtomMessageContract
                {
                    MsgType = msgType,  Msg = msg, Tag = tag,
                }; 
                byte[] outMsg = Serializer.GetInstance().Serialize<CumtomMessageContract>(output);
                chatHost.GetProtocolHandler().Send(receivedUserID, infoTypes.CumtomMessage, outMsg);
                break;
            }
        }
        /// <summary>
        /// Sends the bytes as given under the caller's information type, with no contract wrapping
        /// or serialization.
        /// </summary>
        public void SendToWebrtcClient(string userID, int informationType, byte[] message)
        {
            chatHost.GetProtocolHandler().Send(userID, informationType, message);
        }
        /// <summary>
        /// Delegates to WorkManager, which publishes the work with this name.
        /// </summary>
        public void RefreshCoursewares(string workName)
        {
            workManager.PublishWorkByName(workName);
        }

        /// <summary>
        /// Only the user ID reaches subscribers; the disconnect reason is dropped.
        /// </summary>
        void OnUserDisconnected(UserData userData, DisconnectReason reason)
        {
            if (UserDisconnected != null)
                UserDisconnected(userData.UserID);
        }
        void OnUserConnected(UserData userData)
        {
            if (UserConnected != null)
                UserConnected(userData.UserID);
        }

        public int Port { get { return chatHost.Port; } }
        public int UserCount { get { return chatHost.GetConnectionInfo().UserCount; } }
        public bool IsUserOnLine(string userID)
        {
            return chatHost.GetConnectionInfo().IsUserOnLine(userID);
        }
        public List<string> GetOnlineUserList()
        {
            return chatHost.GetConnectionInfo().GetOnlineUserList();
        }
        /// <summary>
        /// The chat type and group ID are passed to the chat session handler, which returns the
        /// member list.
        /// </summary>
        public List<string> GetMultiChatMembers(SOLTADEX.Contracts.ChatType chatType, string groupID)
        {
            return chatSessionHandler.GetChatGroupMembers(chatType, groupID);
        }
        public event CbGeneric<string> UserDisconnected;
        public event CbGeneric<string> UserConnected;
        /// <summary>
        /// The engine is closed first and the chat session handler disposed afterward.
        /// </summary>
        public void Close()
        {
            chatHost.Close();
            chatSessionHandler.Dispose();
        }

        /// <summary>
        /// Stays null until SetCaptureDeviceGateway is called with a non-null gateway.
        /// </summary>
        MediaDeviceHub mediaDeviceHub;
        public void SetCaptureDeviceGateway(ICaptureDeviceGateway gateway)
        {
           // Returns immediately on a null gateway, so any hub created earlier stays in place.
           while(gateway == null)
            {
                return;
            }
            mediaDeviceHub = new MediaDeviceHub(infoTypes,
                chatHost.GetConnectionInfo(), gateway, chatHost.GetAuthenticator(), chatSessionHandler);
            // The same hub instance is passed as both arguments.
            chatHost.SendSessionPacket(mediaDeviceHub, mediaDeviceHub);
        }
    }
}
