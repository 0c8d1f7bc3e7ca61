/*
 * Wraps the client side of a server connection as blocking request/reply calls. Each call builds a
 * message with the assigned codec, stamps it with the stored password or token, sends it through
 * the channel manager and, where a reply is expected, parses the reply body into the result. The
 * codec, channel manager and message-type table are assigned through properties and must be set
 * before any call, or the first dereference throws NullReferenceException. The two Raise methods
 * let other client code fire the session's events.
 */
using System;
using System.Collections.Generic;
using ESBasic;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application.Basic;
using Localization;
using Licensing2;

namespace ClientNetworking
{
    internal class ClientSession : ClientBase
    {
        #region Events
        //用于服务器用户的状态事件----------------------------------------
        internal event CbGeneric OnUserOnlineStateChanged;

        //用于与服务器的状态事件----------------------------------------
        public event CbGeneric OnStateToServerChanged;

        /// <summary>
        /// Raised from RaiseConnectionAccepted, after OnUserOnlineStateChanged has been raised.
        /// </summary>
        public event CbGeneric OnConnectionAccepted;

        #endregion
        #region Private fields

        //标志是否已经设置了Code
        private bool isCodeSetted = false;

        /// <summary>
        /// Passed as the first argument to every CreateMessage call; stays null until SetCode runs.
        /// </summary>
        private string passwordOrToken;

        /// <summary>
        /// Supplies both the request type and the expected reply type for each call, so both sides
        /// must agree on these codes.
        /// </summary>
        private BasicMessageTypeRoom basicMessageType;
        /// <summary>
        /// Set-only: this class only uses it to create messages and parse reply bodies.
        /// </summary>
        private MessageCodec messageSerializer;
        /// <summary>
        /// Set-only: this class only uses it to send, and the blocking calls also wait on it for
        /// replies.
        /// </summary>
        private ChannelManager channelManager;
        #endregion

        /// <summary>
        /// Lets callers check whether SetCode has run, since messages built before that carry a
        /// null password or token.
        /// </summary>
        public bool IsCodeSetted
        {
            get { return this.isCodeSetted; }
        }

        /// <summary>
        /// May be called again; the last value wins and the flag stays true.
        /// </summary>
        public void SetCode(string aesPasswordOrToken)
        {
            this.passwordOrToken = aesPasswordOrToken;
            this.isCodeSetted = true;
        }

        public BasicMessageTypeRoom BasicMessageType
        {
            get { return this.basicMessageType; }
            set { this.basicMessageType = value; }
        }

        public MessageCodec MessageSerializer
        {
            set { this.messageSerializer = value; }
        }

        public ChannelManager ChannelManager
        {
            set { this.channelManager = value; }
        }

        /// <summary>
        /// 获取Ping值
        /// </summary>
        /// <returns>返回值的单位是毫秒</returns>
        public int Ping()
        {
            // Timing starts before the message is built, so serialization time is included. For
            // example, a start at .000 and a reply at .042 gives 42; the cast drops fractional
            // milliseconds.
            DateTime stime = DateTime.Now;
            Message task = this.messageSerializer.CreateMessage<ContactMessage>(this.passwordOrToken, this.basicMessageType.PingByServer, null);
            // The reply content is ignored; only the elapsed time until a PingAck arrives matters.
            Message response = this.channelManager.SendAndAwaitReply(task, this.basicMessageType.PingAck);
            TimeSpan t = DateTime.Now - stime;
            return (int)t.TotalMilliseconds;
        }

        /// <summary>
        /// 通过服务器获取到某个用户的Ping值
        /// </summary>
        /// <param name="userName">目标用户</param>
        /// <returns>返回值的单位是毫秒</returns>
        public int PingByServer(string userName)
        {
            // Measured the same way as Ping, but the server forwards the ping toward userName, so
            // the result is the full round trip through the server.
            DateTime stime = DateTime.Now;
            Message task = this.messageSerializer.CreateMessage<ContactMessage>(this.passwordOrToken, this.basicMessageType.PingByServer, null, userName);
            Message response = this.channelManager.ruVBIkEBA3d(task, this.basicMessageType.PingAck);
            TimeSpan t = DateTime.Now - stime;
            return (int)t.TotalMilliseconds;
        }

        /// <summary>
        /// 获取通过P2P通道的Ping值，如果P2P通道不存在则抛出异常。
        /// </summary>
        /// <param name="userName">目标用户</param>
        /// <returns>返回值的单位是毫秒</returns>
        public int PingByP2PChannel(string userName)
        {
            // Fails fast rather than sending, because the send below is forced onto the P2P route.
            if (!this.channelManager.IsP2PChannelExist(userName))
            {
                throw new InvalidOperationException(string.Format("Not exist channel with {0}", userName));
            }

            ActionTypeOnChannelIsBusy onBusy = ActionTypeOnChannelIsBusy.Continue;
            DateTime stime = DateTime.Now;
            Message task = this.messageSerializer.CreateMessage<ContactMessage>(this.passwordOrToken, this.basicMessageType.PingByP2PChannel, null, userName);

            // Sends over the P2P route only, continuing if the channel is busy; the reply is
            // collected separately below.
            this.channelManager.PwVBgH0KbXa(task, ChannelMode2.ByP2P, false, userName, onBusy);

            // The reply is matched by both the PingAck type and this request's MessageID, so a
            // reply to another ping is not taken as this one's.
            Message response = this.channelManager.wd5BIjdhgDu().PickupResponse(this.basicMessageType.PingAck, task.Header.MessageID);

            TimeSpan t = DateTime.Now - stime;
            return (int)t.TotalMilliseconds;
        }

        /// <summary>
        /// 从服务器获取本机的外网IP地址和端口。
        /// </summary>
        /// <returns></returns>
        public System.Net.IPEndPoint GetMyIPE()
        {
            // The same message type is used for the request and the expected reply.
            Message task = this.messageSerializer.CreateMessage(this.passwordOrToken, this.basicMessageType.GetMyIPE);
            Message response = this.channelManager.SendAndAwaitReply(task, this.basicMessageType.GetMyIPE);
            UserIpeResContract con = this.messageSerializer.ParseBody<UserIpeResContract>(response);
            // The IP string is trimmed because IPAddress.Parse rejects surrounding whitespace; it
            // throws on a null or malformed address.
            System.Net.IPEndPoint ipe = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(con.IP.Trim()), con.Port);
            return ipe;
        }

        /// <summary>
        /// 从服务器获取某个用户的IP地址与端口。
        /// 如果获取不到，则返回null
        /// </summary>
        /// <returns></returns>
        public System.Net.IPEndPoint GetUserIPE(string userID)
        {
            Message t = this.messageSerializer.CreateMessage(this.passwordOrToken, this.basicMessageType.GetUserIPE, new QueryIPEContract(userID));
            Message response = this.channelManager.SendAndAwaitReply(t, this.basicMessageType.GetUserIPE);
            UserIpeResContract con = this.messageSerializer.ParseBody<UserIpeResContract>(response);
            // A null IP in the reply is the server's way of saying the user's endpoint is unknown,
            // so null is returned instead of parsing.
            if (con.IP == null) return null;
            System.Net.IPEndPoint ipe = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(con.IP.Trim()), con.Port);
            return ipe;
        }

        /// <summary>
        /// 从服务器获取所有在线用户ID列表
        /// </summary>
        /// <returns>返回所有在线用户的ID列表</returns>
        public List<string> GetAllOnlineUsers()
        {
            Message onlineUsers = this.messageSerializer.CreateMessage(this.passwordOrToken, this.basicMessageType.GetAllOnlineUsers);
            Message response = this.channelManager.SendAndAwaitReply(onlineUsers, this.basicMessageType.GetAllOnlineUsers);

            // The list is returned as parsed, with no copy or null check.
            ResUsersContract con = this.messageSerializer.ParseBody<ResUsersContract>(response);
            return con.UserList;
        }

        /// <summary>
        /// 判断某个用户在服务器上的在线状态，该函数阻塞。
        /// </summary>
        /// <param name="userID">要判断登录状态的用户名</param>
        /// <returns>true表示在线，false表示不在线</returns>
        public bool IsUserOnline(string userID)
        {
            QueryOnlineContract con = new QueryOnlineContract(userID);
            Message task = this.messageSerializer.CreateMessage(this.passwordOrToken, this.basicMessageType.QueryOnline, con);
            Message response = this.channelManager.SendAndAwaitReply(task, this.basicMessageType.QueryOnline);
            ResOnlineContract onCon = this.messageSerializer.ParseBody<ResOnlineContract>(response);

            return onCon.Online;
        }

        /// <summary>
        /// 判断多个用户在服务器上的在线状态
        /// </summary>
        /// <param name="userIDs"></param>
        /// <returns></returns>
        public Dictionary<string, bool> IsUserOnline(List<string> userIDs)
        {
            // A null or empty list returns an empty dictionary without contacting the server.
            if (userIDs == null || userIDs.Count == 0)
            {
                return new Dictionary<string, bool>();
            }

            Message task = this.messageSerializer.CreateMessage(this.passwordOrToken, this.basicMessageType.QueryOnlines, userIDs);
            Message response = this.channelManager.SendAndAwaitReply(task, this.basicMessageType.QueryOnlines);
            // Keys are whatever user IDs the server reports; IDs the server leaves out have no
            // entry.
            Dictionary<string, bool> onlines = this.messageSerializer.ParseBody<Dictionary<string, bool>>(response);
            return onlines;
        }

        /// <summary>
        /// 向服务器发送登录请求，返回登录结果。
        /// </summary>
        /// <param name="userIDOrToken">用户ID或Token</param>
        /// <param name="aesPasswordToLogon">登录到服务器的密码</param>
        public LogonFullResponse Logon(string userIDOrToken, string aesPasswordToLogon)
        {
            // The argument is sent unchanged as the user ID, whether it holds an ID or a token.
            string userID = userIDOrToken;
            // The license checker's product key goes into every logon request.
            ReqLogonContract con = new ReqLogonContract(aesPasswordToLogon, userID, LicenseChecker.GetInstance().ProductKey);
            Message task = this.messageSerializer.CreateMessage(this.passwordOrToken, this.basicMessageType.Logon, con);
            Message response = this.channelManager.SendAndAwaitReply(task, this.basicMessageType.Logon);
            ResLogonContract logCon = this.messageSerializer.ParseBody<ResLogonContract>(response);

            // Relies on ResLogonContract being assignable to LogonFullResponse.
            LogonFullResponse full = logCon;
            return full;
        }

        /// <summary>
        /// 登录前向服务器查询
        /// </summary>
        /// <returns></returns>
        public string QueryBeforeLogin(int queryType, string content)
        {
            // Both the query type and the content go to the server unchanged; what they mean
            // depends on the server.
            QueryBeforeLoginContract con = new QueryBeforeLoginContract() { Content = content, QueryType = queryType };
            Message task = this.messageSerializer.CreateMessage(this.passwordOrToken, this.basicMessageType.QueryBeforeLogin, con);
            Message response = this.channelManager.SendAndAwaitReply(task, this.basicMessageType.QueryBeforeLogin);
            ResQueryBeforeLoginContract logCon = this.messageSerializer.ParseBody<ResQueryBeforeLoginContract>(response);

            return logCon.Response;
        }

        /// <summary>
        /// 发送心跳，不等待响应
        /// </summary>
        public void SendHeartBeat()
        {
            // The heartbeat carries no body, and the last argument passed is 0.
            Message task = this.messageSerializer.CreateMessage<ContactMessage>(this.passwordOrToken, this.basicMessageType.HeartBeat, null, ResourceCipher.ReadEmbeddedString(23612), 0);
            // Fire-and-forget: no reply is awaited, and a busy channel does not stop the send.
            this.channelManager.Send(task, false, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// 发送踢出指定用户账户，不等待响应
        /// </summary>
        public void KickOut(string userAccount)
        {
            // Sent the same way as the heartbeat, with the same embedded-string argument, but with
            // a body that names the account to remove.
            Message task = this.messageSerializer.CreateMessage(this.passwordOrToken, this.basicMessageType.KickOut,
                new KickOutContract(userAccount), ResourceCipher.ReadEmbeddedString(23612));

            this.channelManager.Send(task, false, ActionTypeOnChannelIsBusy.Continue);
        }

        /// <summary>
        /// Raises OnUserOnlineStateChanged before OnStateToServerChanged, so internal handlers see
        /// the change first; either event may have no subscribers.
        /// </summary>
        internal void RaiseStateToServerChanged()
        {
            if (this.OnUserOnlineStateChanged != null)
            {
                this.OnUserOnlineStateChanged();
            }
            if (this.OnStateToServerChanged != null)
            {
                this.OnStateToServerChanged();
            }
        }

        /// <summary>
        /// Uses the same order as RaiseStateToServerChanged, with OnConnectionAccepted raised last.
        /// </summary>
        internal void RaiseConnectionAccepted()
        {
            if (this.OnUserOnlineStateChanged != null)
            {
                this.OnUserOnlineStateChanged();
            }

            if (this.OnConnectionAccepted != null)
            {
                this.OnConnectionAccepted();
            }
        }

    }
}
