/*
 * Routes incoming messages. Its collaborators (codec, message-type registry, connection host,
 * channel manager and responder) are injected through property setters before use. CanProcess
 * accepts a message type only when the registry contains it. Handlers for MessageReceived are
 * added and removed without taking a lock.
 */
using System;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
using Messaging;
using InformationHandling;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application;

namespace MessageRouting
{
    internal partial class MessageRouter : IMessageHandler
    {
        private BlobAssembler blobAssembler;
        internal event ESBasic.CbGeneric<string, int, byte[], string> MessageReceived
        {
            add
            {
                // Snapshot of the current handler list; the loop below retries until its swap is
                // not overtaken by another thread.
                var broadcast = this.messageReceived;
                ESBasic.CbGeneric<string, int, byte[], string> systemDelegate;
                do
                {
                    systemDelegate = broadcast;
                    var passback = (ESBasic.CbGeneric<string, int, byte[], string>)Delegate.Combine(systemDelegate, value);
                    // CompareExchange stores the combined delegate only if the field still holds
                    // the snapshot, and it returns whatever it found there. If another thread
                    // changed the field in between, the loop repeats from that newer value, so no
                    // subscriber is lost.
                    broadcast = System.Threading.Interlocked.
                    CompareExchange(ref messageReceived, passback, systemDelegate);
                }
                while (broadcast != systemDelegate);
            }
            remove
            {
                var broadcast = this.messageReceived;
                ESBasic.CbGeneric<string, int, byte[], string> systemDelegate;
                do
                {
                    systemDelegate = broadcast;
                    // Delegate.Remove yields null after the last handler goes, which leaves the
                    // field null. Removing a handler that was never added leaves the list
                    // unchanged.
                    var passback = (ESBasic.CbGeneric<string, int, byte[], string>)Delegate.Remove(systemDelegate, value);
                    broadcast = System.Threading.Interlocked.
                    CompareExchange(ref messageReceived, passback, systemDelegate);
                }
                while (broadcast != systemDelegate);
            }
        }
        /// <summary>
        /// Hides the backing delegate from the debugger's variable views, so only the event is
        /// shown.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ESBasic.CbGeneric<string, int, byte[], string> messageReceived;
        private MessageCodec serializer;
        private CustomizeMessageTypeRoom messageTypes;
        private IConnectionHost informationHandler;
        private ChannelManager sender;
        private TheilOig9aH02BoxD7l responder;
        public MessageCodec Serializer { set { serializer = value; } }
        public CustomizeMessageTypeRoom MessageTypes { get { return messageTypes; } set { messageTypes = value; } }
        public IConnectionHost InformationHandler { set { informationHandler = value; } }
        public ChannelManager Sender { set { sender = value; } }
        public TheilOig9aH02BoxD7l Responder { set { responder = value; } }
        /// <summary>
        /// messageTypes must be assigned through MessageTypes before this is called.
        /// </summary>
        public bool CanProcess(int a) { return messageTypes.Contains(a); }
    }
}
