using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application.Basic;
using Licensing2;

namespace RoomMessaging
{
    using Messages;
    using PresenceClient;

    /// <summary>
    /// Handles the room's control message types. Every setter must be called before CanProcess or
    /// ProcessMessage is used.
    /// </summary>
    internal class RoomMessageProcessor : IMessageHandler
    {
        private BasicMessageTypeRoom messageTypes;
        private MessageCodec messageCodec;
        private ChannelManager busyChannelSender;
        private ClientSocket localEndpoint;
        private ChatServiceClient pushOutHandler;

        public BasicMessageTypeRoom GetMessageTypes() { return messageTypes; }
        public void SetMessageTypes(BasicMessageTypeRoom types) { this.messageTypes = types; }
        public void SetChannelRouter(MessageCodec codec) { this.messageCodec = codec; }
        public void SetBusyChannelSender(ChannelManager sender) { this.busyChannelSender = sender; }
        public void SetLocalEndpoint(ClientSocket endpoint) { this.localEndpoint = endpoint; }
        internal void SetPushOutHandler(ChatServiceClient handler) { this.pushOutHandler = handler; }

        public bool CanProcess(int msgType)
        {
            // Only message types listed in messageTypes are routed to this processor.
            return this.messageTypes.Contains(msgType);
        }

        public Message ProcessMessage(Message request)
        {
            // Server pings and P2P pings get the same reply: an empty PingAck whose header is
            // built as the response to the request's header.
            if (request.Header.MessageType == this.messageTypes.PingByServer)
            {
                MessageHeader header = this.messageCodec.CreateResponseHeader(request.Header);
                header.MessageType = this.messageTypes.PingAck;
                Message response = this.messageCodec.CreateMessage<ContactMessage>(header, null);
                // Passes Continue as the busy-channel action when the ack is sent.
                this.busyChannelSender.Send(response, true, ActionTypeOnChannelIsBusy.Continue);
            }
            else if (request.Header.MessageType == this.messageTypes.PingByP2PChannel)
            {
                MessageHeader header = this.messageCodec.CreateResponseHeader(request.Header);
                header.MessageType = this.messageTypes.PingAck;
                Message response = this.messageCodec.CreateMessage<ContactMessage>(header, null);
                this.busyChannelSender.Send(response, true, ActionTypeOnChannelIsBusy.Continue);
            }
            else if (request.Header.MessageType == this.messageTypes.BeingPushedOutNotify)
            {
                // Being pushed out raises connection events; being kicked out raises status
                // events.
                this.pushOutHandler.RaiseConnectionEvents();
            }
            else if (request.Header.MessageType == this.messageTypes.BeingKickedOutNotify)
            {
                this.pushOutHandler.RaiseStatusEvents();
            }
            else if (request.Header.MessageType == this.messageTypes.CallClient)
            {
                // The CallClient body supplies the instance ID that is reported along with the
                // local endpoint's IP address and port.
                CallClientContract content = this.messageCodec.ParseBody<CallClientContract>(request);

                LicenseMonitor monitor = new LicenseMonitor();
                monitor.ReportStatus(content.InstanceID, localEndpoint.GetEndPoint().IPAddress, localEndpoint.GetEndPoint().Port);
            }
            // Every branch returns null, so any reply goes out through busyChannelSender.
            return null;
        }
    }
}
