/*
 * Wraps a byte payload and an integer info type into messages and hands them to a channel manager,
 * choosing the message type and the send route from the caller's flags. The message codec, the
 * message-type table and the channel manager are supplied through setters, and every send or
 * receive method dereferences them. Large payloads are cut into numbered fragments that share one
 * id taken from an interlocked counter. Replies to fragmented queries arrive through CacheFragment
 * into a keyed store that ReceiveAsync polls. Request/response methods either block on the channel
 * manager or forward its outcome to a caller-supplied handler.
 */
using System;
using SOLTADEX.Communication.Plus.Application;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
using SOLTADEX.Communication.Basic;
using System.Threading;
using ADNbxQiRPf5HK4ScVJB;
using AJWr4X7ElkXGN5YTQ0H;
using DataSending;
using dTXUlJiG9nDGrFDGGjr;
using Ej1GFlCrL8kg7sqrLPL;
using KRenudlUR41nP4GXlDv;
using Localization;
using ndZYILC01rjt63wksPx;
using PropertySerialization;
using ovwhsQiHuQ1BIcxwmLW;

namespace Messaging
{
    internal class BinaryArgsChannel : IDataSender
    {
        /// <summary>
        /// Holds reply bytes keyed by the message id that SendFragments returns; CacheFragment adds
        /// entries, and ReceiveAsync waits for, reads and removes them.
        /// </summary>
        private ESBasic.ObjectManagement.Managers.ObjectManager<int, byte[]> manager = new ESBasic.ObjectManagement.Managers.ObjectManager<int, byte[]>();
        private bool isRemote;
        private string remoteName;
        private CustomizeMessageTypeRoom messageType;
        private MessageCodec messageSerializer;
        private ChannelManager channelManager;
        /// <summary>
        /// Source of blob ids. It is raised with Interlocked.Increment, so concurrent SendFragments
        /// calls get distinct ids; the first id handed out is 1.
        /// </summary>
        private int fragmentSeed;

        /// <summary>
        /// Stores a reply so a waiting ReceiveAsync loop can find it; seq must equal the message id
        /// of the last fragment of the matching query, or the loop never sees it.
        /// </summary>
        internal void CacheFragment(int seq, byte[] bs)
        {
            this.manager.Add(seq, bs);
        }

        /// <summary>
        /// Becomes true only through SetDestination; nothing else in this class sets isRemote.
        /// </summary>
        public bool HasDestination
        {
            get
            {
                return this.isRemote;
            }
        }

        /// <summary>
        /// The name is passed as the first name argument of every CreateMessage call here, so
        /// before this call those messages carry null.
        /// </summary>
        public void SetDestination(string name)
        {
            this.remoteName = name;
            this.isRemote = true;
        }

        public CustomizeMessageTypeRoom MessageTypes
        {
            get
            {
                return this.messageType;
            }
            set
            {
                this.messageType = value;
            }
        }

        /// <summary>
        /// Write-only; must be set before any send or receive, since all of them build messages
        /// through it.
        /// </summary>
        public MessageCodec Builder
        {
            set
            {
                this.messageSerializer = value;
            }
        }

        /// <summary>
        /// Write-only; must be set before use, since every route, connection check and timeout
        /// lookup goes through it.
        /// </summary>
        public ChannelManager Transport
        {
            set
            {
                this.channelManager = value;
            }
        }

        #region Send Methods
        public bool Send(string remoteContractName, int infoType, byte[] data, bool postMode, ActionTypeOnChannelIsBusy actionNoError)
        {
            return this.Send(remoteContractName, infoType, data, postMode, actionNoError, DeliveryMode.None);
        }

        /// <summary>
        /// Picks InformationByPost or InformationBySend from postMode, then the route: PreferSend
        /// when the name equals embedded string 23612 or the mode is Speed, Send for None, and
        /// otherwise TrySend with P2PFirst. For example, name "X" with mode Safe goes through
        /// TrySend.
        /// </summary>
        public bool Send(string remoteContractName, int infoType, byte[] data, bool postMode, ActionTypeOnChannelIsBusy actionNoError, DeliveryMode preferPriority)
        {
            // A null name is replaced before the message is built, so it then matches the first
            // route test below and goes through PreferSend.
            if (remoteContractName == null)
            {
                remoteContractName = ResourceCipher.ReadEmbeddedString(23612);
            }

            int opeInfoType;
            if (postMode)
            {
                opeInfoType = this.messageType.InformationByPost;
            }
            else
            {
                opeInfoType = this.messageType.InformationBySend;
            }

            Message packet = this.messageSerializer.CreateMessage<BinaryInformationContract>(this.remoteName, opeInfoType, new BinaryInformationContract(infoType, data), remoteContractName);
            bool success;
            if (remoteContractName == ResourceCipher.ReadEmbeddedString(23612) || preferPriority == DeliveryMode.Speed)
            {
                success = this.channelManager.PreferSend(packet, postMode, actionNoError);
            }
            else if (preferPriority == DeliveryMode.None)
            {
                success = this.channelManager.Send(packet, postMode, actionNoError);
            }
            else
            {
                success = this.channelManager.TrySend(packet, ChannelMode2.P2PFirst, postMode, remoteContractName, actionNoError);
            }
            return success;
        }

        /// <summary>
        /// Unlike Send, a null name is passed through unchanged and the caller chooses the channel
        /// mode directly.
        /// </summary>
        public bool TrySend(string remoteContractName, int infoType, byte[] data, ChannelMode2 channelMode, bool postMode, ActionTypeOnChannelIsBusy actionNoError)
        {
            int opeInfoType;
            if (postMode)
            {
                opeInfoType = this.messageType.InformationByPost;
            }
            else
            {
                opeInfoType = this.messageType.InformationBySend;
            }

            Message packet = this.messageSerializer.CreateMessage<BinaryInformationContract>(this.remoteName, opeInfoType, new BinaryInformationContract(infoType, data), remoteContractName);
            bool success = this.channelManager.TrySend(packet, channelMode, postMode, remoteContractName, actionNoError);

            return success;
        }

        public void Post(string remoteContractName, int infoType, byte[] data)
        {
            // Always uses the InformationBySend type regardless of delivery wishes, posts with a
            // null second argument and reports no outcome.
            Message packet = this.messageSerializer.CreateMessage<BinaryInformationContract>(this.remoteName, this.messageType.InformationBySend, new BinaryInformationContract(infoType, data), remoteContractName);
            this.channelManager.Post(packet, null);
        }

        /// <summary>
        /// Send dependable infomation to the destination
        /// </summary>
        /// <param name="remoteContractName"></param>
        /// <param name="infoType"></param>
        /// <param name="data"></param>
        public void SendWithCallback(string remoteContractName, int infoType, byte[] data)
        {
            if (remoteContractName == null)
            {
                remoteContractName = ResourceCipher.ReadEmbeddedString(23612);
            }
            // Built with InformationNeedAck and sent as a request expecting the Ack type; the
            // returned value is discarded, so the caller learns nothing of the acknowledgement.
            Message packet = this.messageSerializer.CreateMessage<BinaryInformationContract>(this.remoteName, this.messageType.InformationNeedAck, new BinaryInformationContract(infoType, data), remoteContractName);
            this.channelManager.Request(packet, this.messageType.Ack);
        }

        /// <summary>
        /// Send dependable infomation to the destination. 
        /// </summary>
        /// <param name="remoteContractName"></param>
        /// <param name="infoType"></param>
        /// <param name="data"></param>
        /// <param name="handler">Handler for the callback</param>
        /// <param name="handlerParameter">Parameter for the callback</param>
        public void SendWithAck(string remoteContractName, int infoType, byte[] data, ResultHandler handler, object handlerParameter)
        {
            if (remoteContractName == null)
            {
                remoteContractName = ResourceCipher.ReadEmbeddedString(23612);
            }
            Message packet = this.messageSerializer.CreateMessage<BinaryInformationContract>(this.remoteName, this.messageType.InformationNeedAck, new BinaryInformationContract(infoType, data), remoteContractName);
            // The handler and its parameter travel as the callback state so
            // CallBackOfDependableSendResult can report back to the caller.
            this.channelManager.Request(packet, this.messageType.Ack, new ResponseCallback(this.CallBackOfDependableSendResult), new CallbackState<ResultHandler>(handler, handlerParameter));
        }

        /// <summary>
        /// Reports success purely as ex == null and ignores the reply packet; a null handler means
        /// nothing is called.
        /// </summary>
        private void CallBackOfDependableSendResult(Exception ex, Message packet, object obj)
        {
            CallbackState<ResultHandler> callback = (CallbackState<ResultHandler>)obj;
            if (callback.Handler() != null)
            {
                callback.Handler()(ex == null, callback.Para());
            }
        }

        public void SendWithRetry(string remoteContractName, int infoType, byte[] data, int dataFragementSize)
        {
            // Plain fragmented send with DeliveryMode.None.
            this.SendBlob(remoteContractName, infoType, data, dataFragementSize, DeliveryMode.None);
        }

        /// <summary>
        /// Send BLOB information to the destination by some route.
        /// BLOB is a big object and will be separated into fragements which will recombined by the destination. 
        /// </summary>
        /// <param name="remoteContractName">Remote Contract Name</param>
        /// <param name="infoType">Information Type</param>
        /// <param name="data">Information Content</param>
        /// <param name="dataFragementSize">The size of small fragement, normally it is 1200</param>
        /// <param name="preferPriority"></param>
        public void SendBlob(string remoteContractName, int infoType, byte[] data, int dataFragementSize, DeliveryMode preferPriority)
        {
            this.SendFragments(remoteContractName, infoType, data, dataFragementSize, preferPriority, this.messageType.BlobInformation);
        }

        /// <summary>
        /// Returns the message id of the last fragment sent, or of the single empty fragment, which
        /// ReceiveAsync uses as its reply key.
        /// </summary>
        private int SendFragments(string remoteContractName, int infoType, byte[] data, int dataFragementSize, DeliveryMode preferPriority, int blobMessageType)
        {
            // Guards the division and remainder below against a zero size.
            if (dataFragementSize <= 0)
            {
                throw new ArgumentException(ResourceCipher.ReadEmbeddedString(30640));
            }
            if (remoteContractName == null)
            {
                remoteContractName = ResourceCipher.ReadEmbeddedString(23612);
            }

            // Taken once per call; every fragment of this payload carries the same id so the
            // receiver can regroup them.
            int blobID = Interlocked.Increment(ref this.fragmentSeed);
            // Null or empty data still sends one fragment with index 0, null content and the last
            // flag set. It always goes through PreferSend, whatever preferPriority says.
            if (data == null || data.Length == 0)
            {
                BlobFragmentContract emptyFragment = new BlobFragmentContract(blobID, infoType, 0, (byte[])null, true);
                Message emptyPacket = this.messageSerializer.CreateMessage<BlobFragmentContract>(this.remoteName, blobMessageType, emptyFragment, remoteContractName);
                if (!this.channelManager.PreferSend(emptyPacket, false, ActionTypeOnChannelIsBusy.Continue))
                {
                    throw new Exception(ResourceCipher.ReadEmbeddedString(30734));
                }
                return emptyPacket.Header.MessageID;
            }

            // Ceiling division: 2500 bytes with size 1200 gives 2 plus a remainder of 100, so 3
            // fragments.
            int fragmentCount = data.Length / dataFragementSize;
            if (data.Length % dataFragementSize > 0)
            {
                fragmentCount++;
            }

            int lastMessageID = 0;
            for (int index = 0; index < fragmentCount; index++)
            {
                // Checked before each fragment; when disconnected the loop throws unless the mode
                // is Safe, and fragments already handed over are not recalled.
                bool? connected = this.channelManager.Connected;
                if (!connected.Value && preferPriority != DeliveryMode.Safe)
                {
                    throw new Exception(ResourceCipher.ReadEmbeddedString(30800));
                }

                byte[] fragment;
                if (index < fragmentCount - 1)
                {
                    fragment = new byte[dataFragementSize];
                }
                else
                {
                    // The final fragment takes what is left: 2500 - 2 * 1200 = 100 bytes; for an
                    // exact multiple such as 2400 it gets the full 1200.
                    fragment = new byte[data.Length - index * dataFragementSize];
                }
                Buffer.BlockCopy(data, index * dataFragementSize, fragment, 0, fragment.Length);

                // Only the final index carries the last flag, which marks the end of the payload.
                BlobFragmentContract contract = new BlobFragmentContract(blobID, infoType, index, fragment, index == fragmentCount - 1);
                Message packet = this.messageSerializer.CreateMessage<BlobFragmentContract>(this.remoteName, blobMessageType, contract, remoteContractName);
                // Overwritten on every pass, so the returned id is that of the final fragment.
                lastMessageID = packet.Header.MessageID;

                bool success;
                // Same route choice as Send, but fragments are always sent non-post and continue
                // when the channel is busy.
                if (remoteContractName == ResourceCipher.ReadEmbeddedString(23612) || preferPriority == DeliveryMode.Speed)
                {
                    success = this.channelManager.PreferSend(packet, false, ActionTypeOnChannelIsBusy.Continue);
                }
                else if (preferPriority == DeliveryMode.None)
                {
                    success = this.channelManager.Send(packet, false, ActionTypeOnChannelIsBusy.Continue);
                }
                else
                {
                    success = this.channelManager.TrySend(packet, ChannelMode2.P2PFirst, false, remoteContractName, ActionTypeOnChannelIsBusy.Continue);
                }

                // A failed fragment aborts the whole payload with an exception; earlier fragments
                // have already been sent.
                if (!success)
                {
                    throw new Exception(ResourceCipher.ReadEmbeddedString(30734));
                }
            }
            return lastMessageID;
        }

        /// <summary>
        /// Sends the data as BlobQuery fragments of 1200 bytes in Speed mode with a null name,
        /// which routes them through PreferSend. It then blocks, polling every 5 ms until a reply
        /// is cached under the last fragment's id. It throws TimeoutException once the elapsed
        /// seconds reach the channel manager's TimeoutSec.
        /// </summary>
        public byte[] ReceiveAsync(int infoType, byte[] data)
        {
            int seq = this.SendFragments(null, infoType, data, 1200, DeliveryMode.Speed, this.messageType.BlobQuery);
            DateTime start = DateTime.Now;
            while (!this.manager.Contains(seq))
            {
                Thread.Sleep(5);
                TimeSpan elapsed = DateTime.Now - start;
                if (elapsed.TotalSeconds >= this.channelManager.GetSettings().TimeoutSec)
                {
                    throw new TimeoutException(ResourceCipher.ReadEmbeddedString(30886));
                }
            }
            // The entry is removed after reading so the store keeps only replies that are still
            // awaited.
            byte[] reply = this.manager.Get(seq);
            this.manager.Remove(seq);
            return reply;
        }

        /// <summary>
        /// Send BLOB information by rapid engine.
        /// </summary>
        /// <param name="remoteContractName"></param>
        /// <param name="infoType"></param>
        /// <param name="data"></param>
        /// <param name="tag"></param>
        /// <param name="dataFragementSize"></param>
        internal void SendTagged(string remoteContractName, int infoType, byte[] data, string tag, int dataFragementSize)
        {
            if (remoteContractName == null)
            {
                remoteContractName = ResourceCipher.ReadEmbeddedString(23612);
            }
            // Data and tag are wrapped in one contract and serialized, and the resulting bytes are
            // fragmented as BlobByRapidEngine with DeliveryMode.None.
            BlobAndTagContract contract = new BlobAndTagContract(data, tag);
            byte[] tempData = Serializer.GetInstance().Serialize<BlobAndTagContract>(contract);
            this.SendFragments(remoteContractName, infoType, tempData, dataFragementSize, DeliveryMode.None, this.messageType.BlobByRapidEngine);
        }

        public void Send(int infoType, byte[] data)
        {
            // A null name is replaced further down the Send chain.
            this.Send((string)null, infoType, data);
        }

        /// <summary>
        /// Send infomation to the destination by some route. (Maybe no ack)
        /// </summary>
        /// <param name="remoteContractName">Remote Contract Name</param>
        /// <param name="infoType">Information Type</param>
        /// <param name="data">Information Content</param>
        public void Send(string remoteContractName, int infoType, byte[] data)
        {
            // Non-post, continue when busy, and DeliveryMode.None through the six-argument
            // overload, so the route is Send unless the name matches embedded string 23612.
            this.Send(remoteContractName, infoType, data, false, ActionTypeOnChannelIsBusy.Continue);
        }
        #endregion

        #region Pure Request/Response Mode
        public byte[] ReceiveBytes(int infoType, byte[] data)
        {
            // Blocking request with a null name, which Receive replaces.
            return this.Receive((string)null, infoType, data);
        }

        /// <summary>
        /// Request & reponse,it is a synchronous method and will stop the thread until the responser return the result.
        /// </summary>
        /// <param name="remoteName">Remote Application Name</param>
        /// <param name="data">Information Content</param>
        /// <returns>The responding Information Content</returns>
        public byte[] Receive(string remoteName, int infoType, byte[] data)
        {
            if (remoteName == null)
            {
                remoteName = ResourceCipher.ReadEmbeddedString(23612);
            }
            Message packet = this.messageSerializer.CreateMessage<BinaryInformationContract>(this.remoteName, this.messageType.Request, new BinaryInformationContract(infoType, data), remoteName);
            // Blocks until a message of the Response type arrives or the channel manager fails.
            Message rltPacket = this.channelManager.Request(packet, this.messageType.Response);
            BinaryInformationContract ciJInsideMsg = this.messageSerializer.ParseBody<BinaryInformationContract>(rltPacket);
            // An unparsable reply body becomes a ChannelException whose message is formatted with
            // the target name and the info type.
            if (ciJInsideMsg == null)
            {
                string msg = string.Format(ResourceCipher.ReadEmbeddedString(30384), remoteName, infoType);
                throw new ChannelException(msg);
            }

            return ciJInsideMsg.Content;
        }

        /// <summary>
        /// Request & reponse, it is a asynchronous method and won't stop the thread.
        /// </summary>        
        /// <param name="remoteName">Remote Application Name</param>
        /// <param name="data">Information Content</param>
        /// <param name="handler"> The event handler to process the result</param>
        /// <param name="handlerParameter">The parameter for the event handler</param>
        public void Request(string remoteName, int infoType, byte[] data, CallbackHandler handler, object handlerParameter)
        {
            if (remoteName == null)
            {
                remoteName = ResourceCipher.ReadEmbeddedString(23612);
            }
            Message packet = this.messageSerializer.CreateMessage<BinaryInformationContract>(this.remoteName, this.messageType.Request, new BinaryInformationContract(infoType, data), remoteName);
            this.channelManager.Request(packet, this.messageType.Response, new ResponseCallback(this.ProcessCallbackOnRequest), new CallbackState<CallbackHandler>(handler, handlerParameter));
        }

        /// <summary>
        /// On success parses the reply body into bytes; a parse failure is turned into a
        /// ChannelException and passed to the handler with null bytes. A transport error is passed
        /// on as is, also with null bytes, and a null handler means nothing is called.
        /// </summary>
        private void ProcessCallbackOnRequest(Exception ex, Message packet, object handlerObj)
        {
            CallbackState<CallbackHandler> callbackObj = (CallbackState<CallbackHandler>)handlerObj;
            byte[] rlt = null;
            if (ex == null)
            {
                BinaryInformationContract biData = this.messageSerializer.ParseBody<BinaryInformationContract>(packet);
                if (biData == null)
                {
                    ex = new ChannelException(ResourceCipher.ReadEmbeddedString(30516));
                }
                else
                {
                    rlt = biData.Content;
                }
            }
            if (callbackObj.Handler() != null)
            {
                callbackObj.Handler()(ex, rlt, callbackObj.Para());
            }
        }
        #endregion
    }
}
