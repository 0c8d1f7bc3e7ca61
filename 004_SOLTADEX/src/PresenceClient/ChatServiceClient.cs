/*
 * Sends presence and chat-server requests over a channel and turns the replies into plain results:
 * round-trip ping times, IP endpoints, online status, logon results and pre-login query answers,
 * plus one-way heartbeat and kick-out messages. Each request is built by the MessageCodec held in
 * requestSender, stamped with userID and a type from messageTypes, then sent through the
 * ChannelManager in channel. Those three fields are filled by their setters and must be set before
 * any request method runs. Separately, three handler lists for connected, disconnected and
 * reconnected are updated lock-free and fired by the two Raise methods.
 */
namespace PresenceClient
{
    using ESBasic;
    using Licensing2;
    using Messages;
    using SOLTADEX.Communication.Basic;
    using SOLTADEX.Communication.Plus.Application.Basic;
    using Resources;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net;
    using System.Runtime.CompilerServices;
    using System.Threading;

    
    internal class ChatServiceClient : ChannelStatistics
    {
        /// <summary>
        /// Head of a multicast list, null while empty; changed only through AddConnected and
        /// RemoveConnected and read by both Raise methods.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CbGeneric connectedHandler;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CbGeneric disconnectedHandler;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CbGeneric reconnectedHandler;
        /// <summary>
        /// Set to true only by Initialize and never cleared; IsInitialized reports it, while the
        /// request methods don't check it.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Sender ID on every outgoing message; null until Initialize, so requests sent before then
        /// are built with a null sender ID, including Logon, which passes its own user ID inside
        /// the contract instead.
        /// </summary>
        private string userID;
        /// <summary>
        /// Supplies each request's type and the reply type awaited; most queries await a reply of
        /// the same type they send, while the pings await PingAck.
        /// </summary>
        private BasicMessageTypeRoom messageTypes;
        private MessageCodec requestSender;
        private ChannelManager channel;
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void AddConnected(CbGeneric handler)
        {
            // Lock-free add: read the current list, build a new combined one, and publish it only
            // if the field still holds what was read. If another thread swapped the field in
            // between, CompareExchange returns that newer list, the loop retries on it, and
            // neither handler is lost. Combining with a null list yields just the handler.
            CbGeneric current = this.connectedHandler;
            CbGeneric previous;
            do
            {
                previous = current;
                CbGeneric combined = (CbGeneric) Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange<CbGeneric>(ref this.connectedHandler, combined, previous);
            }
            while (current != previous);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void RemoveConnected(CbGeneric handler)
        {
            CbGeneric current = this.connectedHandler;
            CbGeneric previous;
            do
            {
                previous = current;
                // Delegate.Remove drops the last occurrence of handler; if it is absent the same
                // list comes back and the exchange leaves the field unchanged, and removing the
                // only handler leaves null. Retries work as in AddConnected.
                CbGeneric remaining = (CbGeneric) Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange<CbGeneric>(ref this.connectedHandler, remaining, previous);
            }
            while (current != previous);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddDisconnected(CbGeneric handler)
        {
            // Same compare-and-swap loop as AddConnected, on the disconnected list.
            CbGeneric current = this.disconnectedHandler;
            CbGeneric previous;
            do
            {
                previous = current;
                CbGeneric combined = (CbGeneric) Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange<CbGeneric>(ref this.disconnectedHandler, combined, previous);
            }
            while (current != previous);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveDisconnected(CbGeneric handler)
        {
            // Same compare-and-swap removal as RemoveConnected, on the disconnected list.
            CbGeneric current = this.disconnectedHandler;
            CbGeneric previous;
            do
            {
                previous = current;
                CbGeneric remaining = (CbGeneric) Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange<CbGeneric>(ref this.disconnectedHandler, remaining, previous);
            }
            while (current != previous);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddReconnected(CbGeneric handler)
        {
            // Same compare-and-swap loop, on the reconnected list.
            CbGeneric current = this.reconnectedHandler;
            CbGeneric previous;
            do
            {
                previous = current;
                CbGeneric combined = (CbGeneric) Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange<CbGeneric>(ref this.reconnectedHandler, combined, previous);
            }
            while (current != previous);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveReconnected(CbGeneric handler)
        {
            // Same compare-and-swap removal, on the reconnected list.
            CbGeneric current = this.reconnectedHandler;
            CbGeneric previous;
            do
            {
                previous = current;
                CbGeneric remaining = (CbGeneric) Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange<CbGeneric>(ref this.reconnectedHandler, remaining, previous);
            }
            while (current != previous);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsInitialized()
        {
            return this.initialized;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(string currentUserID)
        {
            // Only records the ID; it sends nothing and can be called again to replace it.
            this.userID = currentUserID;
            this.initialized = true;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BasicMessageTypeRoom GetMessageTypes()
        {
            return this.messageTypes;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetMessageTypes(BasicMessageTypeRoom types)
        {
            this.messageTypes = types;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetRequestSender(MessageCodec sender)
        {
            this.requestSender = sender;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetChannel(ChannelManager targetChannel)
        {
            this.channel = targetChannel;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int MeasureServerPing()
        {
            // Timing wraps building, sending and waiting for the PingAck reply, so it measures a
            // full round trip through the server; the cast truncates, e.g. 12.7 ms becomes 12.
            DateTime start = DateTime.Now;
            Message request = this.requestSender.CreateMessage<ContactMessage>(this.userID, this.messageTypes.PingByServer, null);
            Message response = this.channel.SendAndAwaitReply(request, this.messageTypes.PingAck);
            TimeSpan span = DateTime.Now - start;
            return (int) span.TotalMilliseconds;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int MeasureServerPingRepeated(string destUserID)
        {
            // Timed the same way as MeasureServerPing, from before the request is built until the
            // PingAck reply returns.
            DateTime start = DateTime.Now;
            // Unlike MeasureServerPing, destUserID is added to the request and the reply is
            // awaited through SendP2PAndAwaitReply.
            Message request = this.requestSender.CreateMessage<ContactMessage>(this.userID, this.messageTypes.PingByServer, null, destUserID);
            Message response = this.channel.SendP2PAndAwaitReply(request, this.messageTypes.PingAck);
            TimeSpan span = DateTime.Now - start;
            return (int) span.TotalMilliseconds;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int MeasureP2PPing(string destUserID)
        {
            // Refuses to time a peer without an open P2P channel, throwing with destUserID
            // formatted into the message rather than falling back to the server route.
            if (!this.channel.IsP2PChannelExist(destUserID))
            {
                throw new InvalidOperationException(string.Format(ResourceStringDecoder.DecodeResourceString(0x79A0), destUserID));
            }
            DateTime start = DateTime.Now;
            Message message = this.requestSender.CreateMessage<ContactMessage>(this.userID, this.messageTypes.PingByP2PChannel, null, destUserID);
            // Sent straight to the peer, so the send call itself does not wait for the reply.
            this.channel.SendToPeer(message, MessageKind.Byte, false, destUserID, ActionTypeOnChannelIsBusy.Continue);
            // The reply is matched by PingAck type and the request's MessageID, which ties it to
            // this ping rather than to any other outstanding one.
            Message response = this.channel.GetResponseStore().PickupResponse(this.messageTypes.PingAck, message.Header.MessageID);
            TimeSpan span = DateTime.Now - start;
            return (int) span.TotalMilliseconds;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IPEndPoint GetLocalEndPoint()
        {
            // Carries no body; the reply, of the same GetMyIPE type, holds the address the server
            // reports for this client.
            Message request = this.requestSender.CreateMessage(this.userID, this.messageTypes.GetMyIPE);
            Message response = this.channel.SendAndAwaitReply(request, this.messageTypes.GetMyIPE);
            UserIpeResContract contract = this.requestSender.ParseBody<UserIpeResContract>(response);
            // Trim strips surrounding whitespace from the IP text before parsing; IPAddress.Parse
            // throws FormatException for text it can't read.
            return new IPEndPoint(IPAddress.Parse(contract.IP.Trim()), contract.Port);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IPEndPoint GetUserEndPoint(string targetUserID)
        {
            Message request = this.requestSender.CreateMessage<QueryIPEContract>(this.userID, this.messageTypes.GetUserIPE, new QueryIPEContract(targetUserID));
            Message response = this.channel.SendAndAwaitReply(request, this.messageTypes.GetUserIPE);
            UserIpeResContract contract = this.requestSender.ParseBody<UserIpeResContract>(response);
            // A reply without an IP yields null instead of an endpoint, so callers must check
            // before use.
            if (contract.IP == null)
            {
                return null;
            }
            return new IPEndPoint(IPAddress.Parse(contract.IP.Trim()), contract.Port);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> GetOnlineUsers()
        {
            Message request = this.requestSender.CreateMessage(this.userID, this.messageTypes.GetAllOnlineUsers);
            Message response = this.channel.SendAndAwaitReply(request, this.messageTypes.GetAllOnlineUsers);
            ResUsersContract contract = this.requestSender.ParseBody<ResUsersContract>(response);
            // Returns the list taken from the parsed reply as is.
            return contract.UserList;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsUserOnline(string targetUserID)
        {
            QueryOnlineContract contract = new QueryOnlineContract(targetUserID);
            Message request = this.requestSender.CreateMessage<QueryOnlineContract>(this.userID, this.messageTypes.QueryOnline, contract);
            Message response = this.channel.SendAndAwaitReply(request, this.messageTypes.QueryOnline);
            return this.requestSender.ParseBody<ResOnlineContract>(response).Online;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, bool> IsUserOnline(List<string> userIDs)
        {
            // A null or empty list short-circuits to a new empty dictionary without contacting the
            // server.
            if ((userIDs != null) && (userIDs.Count != 0))
            {
                Message request = this.requestSender.CreateMessage<List<string>>(this.userID, this.messageTypes.QueryOnlines, userIDs);
                Message response = this.channel.SendAndAwaitReply(request, this.messageTypes.QueryOnlines);
                // The reply body is parsed directly as the user-to-status map.
                return this.requestSender.ParseBody<Dictionary<string, bool>>(response);
            }
            return new Dictionary<string, bool>();
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LogonFullResponse Logon(string password, string logonUserID)
        {
            string pwd = password;
            // The contract carries the ID being logged on, the password and the product key from
            // the LicenseChecker singleton; the message sender is still this.userID.
            ReqLogonContract contract = new ReqLogonContract(logonUserID, pwd, LicenseChecker.GetInstance().ProductKey);
            Message request = this.requestSender.CreateMessage<ReqLogonContract>(this.userID, this.messageTypes.Logon, contract);
            Message response = this.channel.SendAndAwaitReply(request, this.messageTypes.Logon);
            ResLogonContract contract2 = this.requestSender.ParseBody<ResLogonContract>(response);
            // ResLogonContract is returned where LogonFullResponse is declared, so it must be
            // assignable to that type.
            return contract2;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string QueryBeforeLogin(int queryType, string content)
        {
            QueryBeforeLoginContract contract = new QueryBeforeLoginContract { 
                Content = content,
                QueryType = queryType
            };
            Message request = this.requestSender.CreateMessage<QueryBeforeLoginContract>(this.userID, this.messageTypes.QueryBeforeLogin, contract);
            Message response = this.channel.SendAndAwaitReply(request, this.messageTypes.QueryBeforeLogin);
            ResQueryBeforeLoginContract contract2 = this.requestSender.ParseBody<ResQueryBeforeLoginContract>(response);
            return contract2.Response;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendHeartBeat()
        {
            // One-way: sent with Send and no reply is awaited; ActionTypeOnChannelIsBusy.Continue
            // is passed as the busy-channel action.
            Message p = this.requestSender.CreateMessage<ContactMessage>(this.userID, this.messageTypes.HeartBeat, null, ResourceStringDecoder.DecodeResourceString(0x5C3C), 0);
            this.channel.Send(p, false, ActionTypeOnChannelIsBusy.Continue);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void KickOut(string targetUserID)
        {
            // Also one-way; the target user travels inside a KickOutContract.
            Message p = this.requestSender.CreateMessage<KickOutContract>(this.userID, this.messageTypes.KickOut, new KickOutContract(targetUserID), ResourceStringDecoder.DecodeResourceString(0x5C3C));
            this.channel.Send(p, false, ActionTypeOnChannelIsBusy.Continue);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void RaiseConnectionEvents()
        {
            // Copying the field to a local before the null check means a concurrent removal can't
            // null it between check and call. Connected handlers run before disconnected ones, and
            // an exception from any handler propagates out, skipping those after it and the
            // disconnected list.
            CbGeneric connected = this.connectedHandler;
            if (connected != null)
            {
                connected();
            }
            CbGeneric disconnected = this.disconnectedHandler;
            if (disconnected != null)
            {
                disconnected();
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void RaiseStatusEvents()
        {
            // Same snapshot pattern; connected handlers run first, then reconnected, with
            // exceptions propagating as in RaiseConnectionEvents.
            CbGeneric connected = this.connectedHandler;
            if (connected != null)
            {
                connected();
            }
            CbGeneric reconnected = this.reconnectedHandler;
            if (reconnected != null)
            {
                reconnected();
            }
        }
    }
}
