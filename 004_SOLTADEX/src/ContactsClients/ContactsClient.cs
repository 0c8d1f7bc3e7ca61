/*
 * Adapts a contacts messaging channel to a client. Setters inject the message-type room, codec and
 * channel session, and Initialize stores the node key and marks the client ready; every query and
 * broadcast reads these, so they must all be set first. A query builds a request contract and
 * encodes it under the node key. It then sends it through the channel session, blocks for the
 * reply of the same message type and parses the reply body. A broadcast addresses a
 * separator-prefixed channel and sends without awaiting a reply. A large blob is serialized once
 * and sent as indexed fragments that share one tag. Notice, status and broadcast events are raised
 * through internal methods that other types in the assembly can call.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

using SOLTADEX.Communication.Plus.Application.Contacts;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application;

namespace ContactsClients
{
    /// <summary>
    /// 将Contacts模块适配OMC中间件。
    /// </summary>
    class ContactsClient : ChannelClients.ChannelClientBase
    {

        #region 内部变量区

        /// <summary>
        /// Contacts模块使用的消息类型
        /// </summary>
        private ContactsMessageTypeRoom contactsMessageTypeRoom;

        /// <summary>
        /// 数据传输代理
        /// </summary>
        private MessageCodec clientProxy;

        /// <summary>
        /// 异步等待器
        /// </summary>
        private ChannelManager syncWaitor;

        /// <summary>
        /// 连接事件源
        /// </summary>
        private ClientSocket connectionEvents;

        /// <summary>
        /// Blob分片广播的标记计数
        /// </summary>
        private int tagCounter;

        #endregion 内部变量区

        #region 外观属性区

        /// <summary>
        /// Supplies the message types used both to build each request and to match its reply, so it
        /// must be set before any query or broadcast.
        /// </summary>
        public void SetContactsRoom(ContactsMessageTypeRoom room)
        {
            this.contactsMessageTypeRoom = room;
        }

        /// <summary>
        /// The codec stamps outgoing messages with the node key and parses reply bodies.
        /// </summary>
        public void SetCodec(MessageCodec codec)
        {
            this.clientProxy = codec;
        }

        /// <summary>
        /// The session carries all traffic: queries use SendAndAwaitReply, broadcasts use SendP2P,
        /// and BroadcastBlob reads its Connected flag before each fragment.
        /// </summary>
        public void SetChannelSession(ChannelManager channel)
        {
            this.syncWaitor = channel;
        }

        public void SetConnectionEvents(ClientSocket sendable)
        {
            this.connectionEvents = sendable;
        }

        #endregion 外观属性区

        #region 相关事件

        /// <summary>
        /// 收到广播的事件。当具体应用收到广播数据时将触发此事件。
        /// </summary>
        public event ESBasic.CbGeneric<string, string, int, byte[], string> BroadcastReceived;

        /// <summary>
        /// The notice and status events are private, so subscribers go through the Add and Remove
        /// methods below.
        /// </summary>
        private event ESBasic.CbGeneric<string> noticeReceived;

        private event ESBasic.CbGeneric<string> statusChanged;

        public void AddNoticeHandler(ESBasic.CbGeneric<string> handler)
        {
            this.noticeReceived += handler;
        }

        public void RemoveNoticeHandler(ESBasic.CbGeneric<string> handler)
        {
            this.noticeReceived -= handler;
        }

        public void AddStatusHandler(ESBasic.CbGeneric<string> handler)
        {
            this.statusChanged += handler;
        }

        public void RemoveStatusHandler(ESBasic.CbGeneric<string> handler)
        {
            this.statusChanged -= handler;
        }

        /// <summary>
        /// The null check skips the call when nobody subscribed; handlers run synchronously on the
        /// raising thread.
        /// </summary>
        internal void RaiseNotice(string message)
        {
            if (this.noticeReceived != null)
                this.noticeReceived(message);
        }

        internal void RaiseStatusChanged(string status)
        {
            if (this.statusChanged != null)
                this.statusChanged(status);

        }

        /// <summary>
        /// All five arguments are forwarded unchanged to every subscriber.
        /// </summary>
        internal void RaiseBroadcastReceived(string sender, string dataType, int blobDataID, byte[] blob, string channel)
        {
            if (this.BroadcastReceived != null)
                this.BroadcastReceived(sender, dataType, blobDataID, blob, channel);

        }

        /// <summary>
        /// 是否已初始化。
        /// </summary>
        private bool initialized;

        /// <summary>
        /// This turns true only through Initialize, and nothing in this class sets it back.
        /// </summary>
        public bool IsReady()
        {
            return this.initialized;
        }

        private string myKey;

        /// <summary>
        /// 设置本节点的Key，并标记为已初始化
        /// </summary>
        public void Initialize(string myKey)
        {
            // The key becomes the sender identity passed to CreateMessage by every query and
            // broadcast.
            this.myKey = myKey;
            this.initialized = true;
        }

        #endregion 相关事件

        #region get List
        /// <summary>
        /// 获取所有在线用户
        /// </summary>
        public List<string> GetAllContacts()
        {
            return GetOnlineUserListByContractName(null, true);
        }

        public List<string> GetOnlineContacts()
        {
            return GetOnlineUserListByContractName(null, false);
        }

        private List<string> GetOnlineUserListByContractName(string contractName, bool getAll)
        {
            // The request flag is the inverse of getAll: GetAllContacts sends false and
            // GetOnlineContacts sends true, each with a null contract name.
            ReqContactsContract reqContract = new ReqContactsContract(!getAll, contractName);
            Message rm = this.clientProxy.CreateMessage<ReqContactsContract>(this.myKey, this.contactsMessageTypeRoom.GetContracts, reqContract);
            // This blocks the calling thread until the session returns the reply matched by the
            // GetContracts type.
            Message returnMessage = this.syncWaitor.SendAndAwaitReply(rm, this.contactsMessageTypeRoom.GetContracts);
            ResContactsContract resContract = this.clientProxy.ParseBody<ResContactsContract>(returnMessage);
            return resContract.UserList;

        }
        #endregion get List

        #region AppClient 接口

        /// <summary>
        /// 获取某用户所在群组的成员
        /// </summary>
        public Groupmates GetGroupmates(string user)
        {
            string user2;
            // 澄清渠道名称
            user2 = Naming.PathUtil.PrependSeparator(user);
            // The contract body carries the user as given, while the separator-prefixed form goes
            // in as the message's channel argument.
            Message ret = this.clientProxy.CreateMessage<GroupContract>(this.myKey, this.contactsMessageTypeRoom.GetGroupMembers, new GroupContract(user), user2);
            Message returnMessage = this.syncWaitor.SendAndAwaitReply(ret, this.contactsMessageTypeRoom.GetGroupMembers);
            return this.clientProxy.ParseBody<GroupmatesContract>(returnMessage);

        }

        /// <summary>
        /// 向渠道中广播消息。通过本方法发送的消息不会被本节点收到。
        /// </summary>
        public void Broadcast(string channel, int blobDataID, byte[] blob, string multicastId, ActionTypeOnChannelIsBusy actionType)
        {
            // The contract keeps the channel name unprefixed; only the message address gets the
            // separator.
            BroadcastContract bc = new BroadcastContract(channel, blobDataID, blob, multicastId, actionType);
            string realChannel;
            // 澄清渠道名称
            realChannel = Naming.PathUtil.PrependSeparator(channel);
            Message ret = this.clientProxy.CreateMessage<BroadcastContract>(this.myKey, this.contactsMessageTypeRoom.BroadcastByServer, bc, realChannel);
            // No reply is awaited, actionType is passed to the session as well as carried in the
            // contract, and the bool result is not checked.
            this.syncWaitor.SendP2P(ret, true, actionType);
        }

        /// <summary>
        /// 向Channel中广播一个大Blob. Blob被切成指定大小的分片。
        /// </summary>
        public void BroadcastBlob(string channel, int blobDataID, byte[] blob, string multicastId, int blobFragmentSize)
        {
            // A zero size would divide by zero when the fragment count is computed, so
            // non-positive sizes are rejected before any work.
            if (blobFragmentSize <= 0)
            {
                throw new ArgumentException(Resources.ResourceStringDecoder.DecodeResourceString(30640));
            }

            BlobAndTagContract allH = new BlobAndTagContract(blob, multicastId);
            // 先将整个Blob序列化得到一个字节数组
            byte[] blobBytes = PropertySerialization.Serializer.GetInstance().Serialize<BlobAndTagContract>(allH);

            // Interlocked gives each call its own tag even when several async broadcasts run at
            // once; every fragment of this call carries the same tag.
            int tagID = Interlocked.Increment(ref this.tagCounter);
            int count;
            // This is ceiling division: 2500 bytes with size 1000 leaves a remainder of 500, so
            // the count is 3; 2000 bytes divide evenly, so the count is 2.
            if ((blobBytes.Length % blobFragmentSize) > 0)
            {
                count = (blobBytes.Length / blobFragmentSize) + 1;
            }
            else
            {
                count = (blobBytes.Length / blobFragmentSize);
            }

            string realChannel;
            // 澄清渠道名称
            realChannel = Naming.PathUtil.PrependSeparator(channel);

            int i;
            for (i = 0; i < count; i++)
            {
                // The connection is checked before each fragment, so a dropped connection stops
                // the loop by throwing instead of sending the rest.
                if (!this.syncWaitor.Connected.Value)
                {
                    throw new Exception(Resources.ResourceStringDecoder.DecodeResourceString(30800));
                }

                byte[] frag;
                // Every fragment but the last is full size and the last takes the remainder. With
                // 2500 bytes and size 1000, fragments start at 0, 1000 and 2000, and the last is
                // 500 bytes.
                if (i < count - 1)
                {
                    frag = new byte[blobFragmentSize];
                    System.Buffer.BlockCopy(blobBytes, i * blobFragmentSize, frag, 0, frag.Length);
                }
                else
                {
                    frag = new byte[blobBytes.Length - i * blobFragmentSize];
                    System.Buffer.BlockCopy(blobBytes, i * blobFragmentSize, frag, 0, frag.Length);
                }
                BlobFragmentContract bfc = new BlobFragmentContract(tagID, blobDataID, i, frag, (i == count - 1)); //多分片中的每一份数据

                Message ret = this.clientProxy.CreateMessage<BlobFragmentContract>(this.myKey, this.contactsMessageTypeRoom.BroadcastBlob, bfc, realChannel);
                // Every fragment is sent with false and Continue. A false result throws, so later
                // fragments are not sent, but earlier ones have already gone out.
                bool b = this.syncWaitor.SendP2P(ret, false, ActionTypeOnChannelIsBusy.Continue);
                if (!b)
                {
                    throw new Exception(Resources.ResourceStringDecoder.DecodeResourceString(30800));
                }
            }
        }

        /// <summary>
        /// 异步向Channel中广播一个大Blob. 如果操作失败，将不会触发异常，回调resultHandler的isSuccess参数为false;成功则为true;
        /// </summary>
        public void BroadcastBlob(string channel, int blobDataID, byte[] blob, string multicastId, int blobFragmentSize, SOLTADEX.Communication.Plus.Application.ResultHandler resultHandler, object state)
        {
            // This returns at once and runs the work on a thread-pool task, so the outcome is
            // reported only through resultHandler.
            Task.Run(delegate ()
            {
                this.BroadcastBlobAndNotify(channel, blobDataID, blob, multicastId, blobFragmentSize, resultHandler, state);
            });
        }

        private void BroadcastBlobAndNotify(string channel, int blobDataID, byte[] blob, string multicastId, int blobFragmentSize, SOLTADEX.Communication.Plus.Application.ResultHandler resultHandler, object state)
        {
            // Any exception, including the size and connection errors thrown by the synchronous
            // overload, becomes a false result, and the exception itself is not passed on.
            try
            {
                this.BroadcastBlob(channel, blobDataID, blob, multicastId, blobFragmentSize);

                // The handler is optional, and state is handed back unchanged.
                if (resultHandler != null)
                    resultHandler(true, state);
            }
            catch (System.Exception)
            {
                if (resultHandler != null)
                    resultHandler(false, state);
            }
        }


        #endregion AppClient 接口
    }
}
