/*
 * Routes each incoming message by comparing its header type with the codes in MessageTypes. Plain,
 * acknowledged and request messages go to the IConnectionHost handler. Blob fragments are first
 * reassembled in one shared BlobAssembler; a whole blob then goes to the handler, the
 * MessageReceived event, or the acknowledger's query results. Ack and query answers are sent
 * through the channel, and only the client-time branch returns a message to the caller. The
 * settable dependencies are used without null checks, so they must be assigned before
 * ProcessMessage runs.
 */
using System;
using Messages;
using Messaging;
using InformationHandling;
using Naming;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
using ESBasic;

namespace App.Messaging
{
    class MessageHandler : IMessageHandler
    {
        /// <summary>
        /// Kept for the handler's lifetime, so fragments arriving in separate ProcessMessage calls
        /// add up in it; both blob branches share it.
        /// </summary>
        private BlobAssembler fragmentAssembler = new BlobAssembler();

        /// <summary>
        /// Raised only for completed BlobByRapidEngine blobs that have a subscriber, with the
        /// source user ID, the envelope's GetRetryCount value and the deserialized message bytes
        /// and tag.
        /// </summary>
        internal event CbGeneric<string, int, byte[], string> MessageReceived;

        private MessageCodec serializer;
        public MessageCodec Serializer { set { this.serializer = value; } }

        private CustomizeMessageTypeRoom messageTypes;
        /// <summary>
        /// CanProcess and every branch of ProcessMessage read these codes, so an unset room makes
        /// both throw NullReferenceException.
        /// </summary>
        public CustomizeMessageTypeRoom MessageTypes
        {
            get { return this.messageTypes; }
            set { this.messageTypes = value; }
        }

        private IConnectionHost informationHandler;
        public IConnectionHost InformationHandler { set { this.informationHandler = value; } }

        private ChannelManager channel;
        public ChannelManager Channel { set { this.channel = value; } }

        private BlobMessenger acknowledger;
        public BlobMessenger Acknowledger { set { this.acknowledger = value; } }

        /// <summary>
        /// 判断是否能处理该类型消息
        /// </summary>
        /// <param name="messageType">消息类型</param>
        /// <returns>能处理返回T否则F</returns>
        public bool CanProcess(int messageType)
        {
            // Only codes held by the room are accepted; any other code is refused here.
            return this.messageTypes.Contains(messageType);
        }



        /// <summary>
        /// 接受消息处理
        /// </summary>
        /// <param name="message">收到的消息</param>
        public Message ProcessMessage(Message message)
        {
            Message response = null;
            // The codes are tested in this order, and a type matching none of them falls through
            // to return null with no action.
            if (message.Header.MessageType == this.messageTypes.InformationBySend || message.Header.MessageType == this.messageTypes.InformationByPost)
            {
                BinaryInformationContract information = serializer.ParseBody<BinaryInformationContract>(message);
                // A header UserID for which IsEmptyOrStartsWithSeparator is true reaches the handler as a null
                // source user.
                string sourceUserID = PathUtil.IsEmptyOrStartsWithSeparator(message.Header.UserID) ? null : message.Header.UserID;
                this.informationHandler.HandleInformation(sourceUserID, information.InformationType, information.Content);
            }
            else if (message.Header.MessageType == this.messageTypes.BlobInformation || message.Header.MessageType == this.messageTypes.BlobByRapidEngine) //发送过来的二进制信息
            {
                BlobFragmentContract fragment = serializer.ParseBody<BlobFragmentContract>(message);
                // Fragments are grouped by sender and destination, and AddFragment returns null until
                // the blob is complete, so only whole blobs are handed on.
                Envelope blobResult = this.fragmentAssembler.AddFragment(message.Header.UserID, message.Header.DestUserID, fragment);
                if (blobResult != null)
                {
                    string sourceUserID = PathUtil.IsEmptyOrStartsWithSeparator(message.Header.UserID) ? null : message.Header.UserID;
                    if (message.Header.MessageType == this.messageTypes.BlobInformation)
                    {
                        // For BlobInformation, the envelope's GetRetryCount value is passed in the
                        // information-type argument and its payload as content.
                        this.informationHandler.HandleInformation(sourceUserID, blobResult.GetRetryCount(), blobResult.GetPayload());
                    }
                    else if (this.MessageReceived != null)
                    {
                        // The payload is read from offset 0 as a BlobAndTagContract, and its
                        // Message and Tag become the event's last two arguments.
                        BlobAndTagContract blobAndTag = PropertySerialization.Serializer.GetInstance().Deserialize<BlobAndTagContract>(blobResult.GetPayload(), 0);

                        this.MessageReceived(sourceUserID, blobResult.GetRetryCount(),
                                        blobAndTag.Message, blobAndTag.Tag);
                    }
                }
            }
            else if (message.Header.MessageType == this.messageTypes.BlobQueryResult)
            {
                BlobFragmentContract fragment = serializer.ParseBody<BlobFragmentContract>(message);
                Envelope blobResult = this.fragmentAssembler.AddFragment(message.Header.UserID, message.Header.DestUserID, fragment);
                if (blobResult != null)
                {
                    // The completed result is stored under the MessageID of the fragment that
                    // finished the blob.
                    this.acknowledger.AddQueryResult(message.Header.MessageID, blobResult.GetPayload());
                }
            }
            else if (message.Header.MessageType == this.messageTypes.InformationNeedAck)
            {
                // The Ack goes out before the body is parsed or handled, so the sender is
                // acknowledged even if parsing or handling then throws.
                MessageHeader ackHeader = this.serializer.CreateResponseHeader(message.Header);
                ackHeader.MessageType = this.messageTypes.Ack;
                Message ackMessage = this.serializer.CreateMessage<ContactMessage>(ackHeader, null);
                this.channel.Send(ackMessage, false, ActionTypeOnChannelIsBusy.Continue);
                BinaryInformationContract information = serializer.ParseBody<BinaryInformationContract>(message);
                string sourceUserID = PathUtil.IsEmptyOrStartsWithSeparator(message.Header.UserID) ? null : message.Header.UserID;
                informationHandler.HandleInformation(sourceUserID, information.InformationType, information.Content);
            }
            else if (message.Header.MessageType == this.messageTypes.Request)
            {
                MessageHeader responseHeader = this.serializer.CreateResponseHeader(message.Header);
                responseHeader.MessageType = this.messageTypes.Response;
                // A failure here is outside the try block, so no Response is sent for a request
                // whose body cannot be parsed.
                BinaryInformationContract query = serializer.ParseBody<BinaryInformationContract>(message);
                BinaryInformationContract answer = null;
                try
                {
                    string sourceUserID = PathUtil.IsEmptyOrStartsWithSeparator(message.Header.UserID) ? null : message.Header.UserID;
                    byte[] result = this.informationHandler.HandleQuery(sourceUserID, query.InformationType, query.Content);
                    answer = new BinaryInformationContract(result);
                }
                finally
                {
                    // Because this runs in finally, a Response is sent even when HandleQuery
                    // throws; answer is then null, and the exception still propagates after the
                    // send.
                    Message answerMessage = this.serializer.CreateMessage<BinaryInformationContract>(responseHeader, answer);
                    this.channel.Send(answerMessage, true, ActionTypeOnChannelIsBusy.Continue);
                }
            }
            else if (message.Header.MessageType == this.messageTypes.GetClientTimeRequest) //请求客户端的时间
            {
                MessageHeader timeHeader = this.serializer.CreateResponseHeader(message.Header);
                timeHeader.MessageType = this.messageTypes.GetClientTimeResponse;
                // The reply carries this machine's local time from DateTime.Now.
                ResGetTimeContract timeContract = new ResGetTimeContract(DateTime.Now);
                response = this.serializer.CreateMessage<ResGetTimeContract>(timeHeader, timeContract);
            }

            // Non-null only for a client-time request; every other branch either sends through the
            // channel or sends nothing.
            return response;
        }
    }
}
