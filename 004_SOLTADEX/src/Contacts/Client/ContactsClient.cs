/*
 * Provides contact queries and broadcasts over a request/reply message channel. The setters inject
 * the message-type table, the codec and the channel manager. Authenticate stores the channel ID
 * that every later message is stamped with. Each query builds a contract, encodes it, sends it and
 * blocks for the reply of the same message type, then decodes the body. Incoming text, status and
 * broadcast events reach subscribers through the internal Raise methods. A blob broadcast is
 * serialized once and split into numbered fragments that share one packet ID.
 */
namespace Contacts.Client
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    using Jdq4eTiz0fp9C7YO8jp;

    using KRenudlUR41nP4GXlDv;

    using ndZYILC01rjt63wksPx;

    using SOLTADEX.Communication.Plus.Application;
    using SOLTADEX.Communication.Plus.Application.Contacts;

    using ChannelClients;

    using ESBasic;
    using SOLTADEX.Communication.Basic;

    using Naming;
    using PropertySerialization;
    class ContactsClient : IQtakmij04d8IugHioj
    {      
        /// <summary>
        /// Supplies the message-type codes that every send reads, so SetMessageRoom must run before
        /// any query or broadcast.
        /// </summary>
        ContactsMessageTypeRoom messageTypeRoom;
        MessageCodec messageSerializer;

        /// <summary>
        /// Carries all requests and fragments; its Connected flag is checked before each blob
        /// fragment.
        /// </summary>
        ChannelManager channelManager;
        IChannelClient channelClient;

        public void SetMessageRoom(ContactsMessageTypeRoom messageRoom)
        {
            this.messageTypeRoom = messageRoom;
        }

        public void SetTransport(MessageCodec serializer)
        {
            this.messageSerializer = serializer;
        }

        public void SetChannel(ChannelManager manager)
        {
            this.channelManager = manager;
        }

        public void SetNotifier(IChannelClient client)
        {
            this.channelClient = client;
        }

        #region ====BroadcastReceived====
      
        /// <summary>
        /// Multicast delegate; the Add and Remove methods combine subscribers with += and -=, and
        /// removing a handler that was never added leaves it unchanged.
        /// </summary>
        private CbGeneric<string> textHandler;
        /// <summary>
        /// The arguments follow RaiseBroadcastReceived: channel ID, sender, fragment count, payload
        /// and contract ID.
        /// </summary>
        public event CbGeneric<string, string, int, byte[], string> BroadcastReceived;

        
        public void AddTextHandler(CbGeneric<string> handle)
        {
            this.textHandler += handle;
        }

        public void RemoveTextHandler(CbGeneric<string> handle)
        {
            this.textHandler -= handle;
        }

        /// <summary>
        /// Set only by Authenticate and reported by IsReady; the send methods below do not read it.
        /// </summary>
        bool ready = false;
        string channelID = null; //与服务器通信的channel

        /// <summary>
        /// Incremented atomically for each blob, so concurrent BroadcastBlob calls, including those
        /// started through Task.Run, get distinct packet IDs; the first blob gets 1.
        /// </summary>
        private int blobPacketID;

        
        public bool IsReady()
        {
            return this.ready;
        }

        public void Authenticate(string channelID)
        {            
            // Calling this again replaces the channel ID that all later messages carry.
            this.channelID = channelID;
            this.ready = true;         
        }

        internal void RaiseTextReceived(string sender)
        {     
            // Invokes each subscribed handler in subscription order; with no subscribers nothing
            // happens.
            if (null != this.textHandler)
            {
                this.textHandler(sender);
            }
        }

        CbGeneric<string> statusHandler;

        public void AddStatusHandler(CbGeneric<string> handle)
        {
            this.statusHandler += handle;
        }

        public void RemoveStatusHandler(CbGeneric<string> handle)
        {
            this.statusHandler -= handle;
        }

        internal void RaiseStatusChanged(string info)
        {
            if (null != this.statusHandler)
            {
                this.statusHandler(info);
            }
        }

        //接收广播消息
        internal void RaiseBroadcastReceived(string channelID, string sender, int fragmentCount, byte[] info, string contractID)
        {
            if (null != this.BroadcastReceived)
            {
                this.BroadcastReceived(channelID, sender, fragmentCount, info, contractID);
            }
        }

        #endregion

        #region ====查询on-line的 contract list====
        public List<string> GetOnlineContacts()
        {
            // A null contract ID with onlyOnline true requests the online users; GetAllContacts
            // sends the same request with false.
            return this.QueryContacts(null, true);
        }

        public List<string> GetAllContacts()
        {
            return this.QueryContacts(null, false);
        }

        List<string> QueryContacts(string contractID,bool onlyOnline)
        {
            // The constructor takes onlyOnline before contractID, the reverse of this method's
            // parameter order.
            ReqContactsContract qc = new ReqContactsContract(onlyOnline,contractID);
            Message exOut = this.messageSerializer.CreateMessage<ReqContactsContract>(this.channelID, this.messageTypeRoom.GetContracts, qc);
            // Blocks until a reply tagged with the same GetContracts type arrives.
            Message exIn = this.channelManager.SendAndAwaitReply(exOut, this.messageTypeRoom.GetContracts);
            ResContactsContract rc = this.messageSerializer.ParseBody<ResContactsContract>(exIn);
            return rc.UserList;
        }
        #endregion

        #region ====Groupmates====
        public Groupmates GetGroupmates(string groupmateName)
        {
            while (true)
            {
                // The group name with a path separator prepended is passed as the extra message
                // argument.
                string randomID = PathUtil.PrependSeparator(groupmateName);
                GroupContract gc = new GroupContract(groupmateName);
                Message exOut = this.messageSerializer.CreateMessage<GroupContract>(this.channelID, this.messageTypeRoom.GetGroupMembers, gc, randomID);
                Message exIn = this.channelManager.SendAndAwaitReply(exOut, this.messageTypeRoom.GetGroupMembers);
                // The body is decoded as GroupmatesContract and returned as Groupmates, so that
                // contract must convert to Groupmates.
                return this.messageSerializer.ParseBody<GroupmatesContract>(exIn);
            }                    
        }

        public void Broadcast(string sender, int fragLength, byte[] info, string contractID,SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy action)
        {
            while (true)
            {
                // The busy-channel action is both carried inside the contract and passed to the
                // send call.
                BroadcastContract bcc = new BroadcastContract(sender, fragLength, info, contractID,action);
                string randomID = PathUtil.PrependSeparator(sender);
                Message exOut = this.messageSerializer.CreateMessage<BroadcastContract>(this.channelID, this.messageTypeRoom.BroadcastByServer, bcc, randomID);
                // Sent with true as the second argument, whereas blob fragments pass false; the
                // boolean result is not checked here.
                this.channelManager.WmxBsX4wXG0(exOut, true, action);
                break;
            }
        }

        public void BroadcastBlob(string sender, int tagID, byte[] info, string contractID, int fragmentLen)
        {
            // A zero or negative fragment length cannot split the blob, so it is rejected with
            // ArgumentException.
            if (fragmentLen > 0)
            {
                BlobAndTagContract blobTag = new BlobAndTagContract(info, contractID);
                // The payload and contract ID are serialized together, so fragment sizes count
                // this serialized form, not info alone.
                byte[] wholeBlob = Serializer.GetInstance().Serialize<BlobAndTagContract>(blobTag);
                int pid = Interlocked.Increment(ref this.blobPacketID);

                // This is ceiling division: a 2500-byte blob with fragmentLen 1000 gives 2, plus 1
                // for the 500-byte remainder, so 3 fragments. A 2000-byte blob gives exactly 2.
                int fragsTotalCount = wholeBlob.Length / fragmentLen;
                if (wholeBlob.Length % fragmentLen > 0)
                {
                    ++fragsTotalCount;
                }

                string randomID = PathUtil.PrependSeparator(sender);
                int fid = 0;

                while (fid < fragsTotalCount)
                {
                    // The connection is rechecked before every fragment, so a drop midway throws
                    // after the earlier fragments have already been sent.
                    if (!this.channelManager.Connected.Value)
                    {
                        throw new Exception("must client login first!");
                    }

                    byte[] fragment = null;
                    if (fid < fragsTotalCount - 1)
                    {
                        fragment = new byte[fragmentLen];
                    }
                    else //最后一个
                    {
                        // The last fragment takes the remainder: with 2500 bytes and fid 2, that
                        // is 2500 - 2000 = 500 bytes. When the length divides evenly, the
                        // remainder equals fragmentLen.
                        fragment = new byte[wholeBlob.Length - fid * fragmentLen];
                    }

                    //碎片
                    Buffer.BlockCopy(wholeBlob, fid * fragmentLen, fragment, 0, fragment.Length);
                    // Each fragment carries the shared packet ID, the tag, its index and a flag
                    // that is true only on the final index.
                    BlobFragmentContract bf = new BlobFragmentContract(pid, tagID, fid, fragment, fid == fragsTotalCount - 1);
                    Message exOut = this.messageSerializer.CreateMessage<BlobFragmentContract>(this.channelID, this.messageTypeRoom.BroadcastBlob, bf, randomID);
                    // A false send result stops the loop with the same exception as a lost
                    // connection.
                    if (!this.channelManager.WmxBsX4wXG0(exOut, false, SOLTADEX.Communication.Basic.ActionTypeOnChannelIsBusy.Continue))
                    {
                        throw new Exception("must client login first!");
                    }

                    ++fid;
                }
            }
            else
            {
                throw new ArgumentException("fragmentLen <=0");
            }
        }

        public void BroadcastBlob(string sender, int tagID, byte[] info, string contractID, int fragmentLen, ResultHandler handle, object miscData)
        {
            // Runs the blocking fragment loop on a thread-pool task and returns at once; the
            // outcome is reported only through handle.
            System.Threading.Tasks.Task.Run(() =>
            {
                this.BroadcastBlobAsync(sender, tagID, info, contractID, fragmentLen, handle, miscData);
            });
        }

        void BroadcastBlobAsync(string sender, int tagID, byte[] info, string contractID, int fragmentLen, ResultHandler handle, object miscData)
        {
            // Any exception, including the ArgumentException for a bad fragment length, is caught
            // and reported as false with miscData, and the exception itself is discarded.
            try
            {
                this.BroadcastBlob(sender, tagID, info, contractID, fragmentLen);
                if (null != handle)
                {
                    handle(true, miscData);
                }
            }
            catch (Exception )
            {
                if (null != handle)
                {
                    handle(false, miscData);
                }
            }
        }

        #endregion
    }
}
