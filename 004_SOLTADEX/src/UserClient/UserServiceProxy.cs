/*
 * Stands in on the client side for a remote user-management module: each query or update packs its
 * arguments into bytes and sends them over the bridge of the ClientBase given to SetChannel,
 * tagged with a numeric action code. Queries use InvokeFunction and decode the returned bytes,
 * while updates use Send and read no reply. Single IDs are encoded as UTF-8 text, and objects and
 * lists go through the shared Serializer. SetChannel must be called before any other member, since
 * each one reads the channel field directly. Connection events are raised from other code through
 * the internal Raise methods.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ESBasic;
using SOLTADEX.Communication.Platform.Core;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using PropertySerialization;
using Transport;

namespace UserClient
{
    /// <summary>
    /// UserManagementModule的代理。
    /// </summary>
    internal class UserServiceProxy : IUserManager, IConnectionManager, IMemberDirectory
    {
        /// <summary>
        /// Action codes name the remote operation for each bridge call; every value here is
        /// distinct and has to match the code the receiving side handles.
        /// </summary>
        private const int BroadcastServerBasisInfoAction = 101;
        private const int IsServerOnlineAction = 102;
        private const int RegisterServerAction = 103;
        private const int UpdateUserAction = 104;
        private const int UpdateUsersAction = 105;
        private const int SetUserAddressAction = 106;
        private const int SetUserTagAction = 107;
        private const int UnregisterServerAction = 108;
        private const int SendNoticeAction = 109;
        private const int GetOnlineUserListAction = 111;
        private const int GetUserDataAction = 112;
        private const int IsUserOnlineAction = 113;
        private const int FilterOnlineUsersAction = 114;
        private const int UserCountAction = 115;
        private const int GetUserContactsAction = 117;

        private ClientBase channel;
        private event CbGeneric<string> userNotified;

        /// <summary>
        /// 用户断开时触发。
        /// </summary>
        public event CbGeneric<string, string> UserDisconnected;

        /// <summary>
        /// 用户连接时触发。
        /// </summary>
        public event CbGeneric<string, string> UserConnected;

        /// <summary>
        /// 设置通信所用的客户端。
        /// </summary>
        public void SetChannel(ClientBase channel)
        {
            this.channel = channel;
        }

        /// <summary>
        /// The null check skips the call when nobody has subscribed, which would otherwise throw
        /// NullReferenceException.
        /// </summary>
        internal void RaiseUserConnected(string userID, string info)
        {
            if (this.UserConnected != null)
            {
                this.UserConnected(userID, info);
            }
        }

        internal void RaiseUserDisconnected(string userID, string info)
        {
            if (this.UserDisconnected != null)
            {
                this.UserDisconnected(userID, info);
            }
        }

        /// <summary>
        /// 获取用户总数。
        /// </summary>
        public int UserCount
        {
            get
            {
                byte[] ret = this.channel.GetBridge().InvokeFunction(UserCountAction, null);
                // Reads the first four bytes of the reply as an Int32 in machine byte order; a
                // reply shorter than four bytes throws ArgumentException.
                return BitConverter.ToInt32(ret, 0);
            }
        }

        public void AddUserNotified(CbGeneric<string> handler)
        {
            this.userNotified += handler;
        }

        public void RemoveUserNotified(CbGeneric<string> handler)
        {
            this.userNotified -= handler;
        }

        /// <summary>
        /// 广播服务器的基本信息。
        /// </summary>
        /// <returns></returns>
        public AcmsBaseInfo BroadcastServerBasisInfo()
        {
            byte[] ret = this.channel.GetBridge().InvokeFunction(BroadcastServerBasisInfoAction, null);
            // Deserialization starts at offset 0, so the whole reply is taken as one serialized
            // object; the same holds for the other Deserialize calls here.
            return Serializer.GetInstance().Deserialize<AcmsBaseInfo>(ret, 0);
        }
        
        /// <summary>
        /// 获取在线用户。第三方UserID
        /// </summary>
        /// <returns></returns>
        public List<string> GetOnlineUserList()
        {
            byte[] ret = this.channel.GetBridge().InvokeFunction(GetOnlineUserListAction, null);
            return Serializer.GetInstance().Deserialize<List<string>>(ret, 0);
        }

        /// <summary>
        /// 获取某个用户的详细信息。
        /// </summary>
        /// <param name="userID">用户ID。第三方UserID</param>
        /// <returns></returns>
        public UserData GetUserData(string userID)
        {
            // UTF8.GetBytes throws ArgumentNullException on a null ID; for example the ID "u42"
            // becomes three bytes.
            byte[] param = System.Text.Encoding.UTF8.GetBytes(userID);
            byte[] ret = this.channel.GetBridge().InvokeFunction(GetUserDataAction, param);
            return Serializer.GetInstance().Deserialize<UserData>(ret, 0);
        }
        /// <summary>
        /// 服务器是否在线。
        /// </summary>
        /// <param name="serverServiceUserID">服务器的serviceUserID。第三方UserID</param>
        /// <returns></returns>
        public bool IsServerOnline(string serverServiceUserID)
        {
            byte[] stir = System.Text.Encoding.UTF8.GetBytes(serverServiceUserID);
            byte[] ret = this.channel.GetBridge().InvokeFunction(IsServerOnlineAction, stir);
            // ToBoolean reads only the first byte of the reply and treats any non-zero value as
            // true.
            return BitConverter.ToBoolean(ret, 0);
        }
        /// <summary>
        /// 用户是否在线。
        /// </summary>
        /// <param name="userID">用户ID。第三方UserID</param>
        /// <returns></returns>
        public bool IsUserOnLine(String userID)
        {
            byte[] p2 = System.Text.Encoding.UTF8.GetBytes(userID);
            byte[] ret = this.channel.GetBridge().InvokeFunction(IsUserOnlineAction, p2);
            // Unlike IsServerOnline, this reply is decoded with the serializer rather than
            // BitConverter, so the two action codes use different reply formats.
            Boolean rr = Serializer.GetInstance().Deserialize<bool>(ret, 0);
            return rr;
        }
       
        /// <summary>
        /// 注册服务器到本管理模块中。
        /// </summary>
        /// <param name="serverInfo">服务器信息</param>
        public void RegisterServer(ApplicationServerInfo serverInfo)
        {
            byte[] param = Serializer.GetInstance().Serialize<ApplicationServerInfo>(serverInfo);
            // Send is one-way: no reply is read, so the caller gets no sign of whether the server
            // accepted the registration.
            this.channel.GetBridge().Send(RegisterServerAction, param);
        }
        
        /// <summary>
        /// 提交某个用户的信息。
        /// </summary>
        /// <param name="userData"></param>
        public void UpdateUser(UserData userData)
        {
            byte[] param = Serializer.GetInstance().Serialize<UserData>(userData);
            this.channel.GetBridge().Send(UpdateUserAction, param);
        }
       
        /// <summary>
        /// 提交多个用户的信息。
        /// </summary>
        /// <param name="userDataList"></param>
        public void UpdateUsers(List<UserData> userDataList)
        {
            byte[] param = Serializer.GetInstance().Serialize<List<UserData>>(userDataList);
            this.channel.GetBridge().Send(UpdateUsersAction, param);
        }

        public List<String> FilterOnlineUsers(IEnumerable<String> userIDs)
        {
            // The sequence is copied into a List because the serializer is called with
            // List<String> as its type; userIDs is enumerated once here, and a null sequence
            // throws ArgumentNullException.
            byte[] param = Serializer.GetInstance().Serialize<List<String>>(new List<String>(userIDs));
            byte[] ret = this.channel.GetBridge().InvokeFunction(FilterOnlineUsersAction, param);
            return Serializer.GetInstance().Deserialize<List<String>>(ret, 0);
        }
        
        /// <summary>
        /// 更新用户基于P2P时的通信地址。
        /// </summary>
        /// <param name="userID">用户ID。第三方UserID</param>
        /// <param name="p2pAddress">基于P2P时的通信地址。</param>
        public void SetUserAddress(string userID, P2PAddress p2pAddress)
        {
            // User ID and address are wrapped in one contract object so both travel in a single
            // payload.
            UserAddressContract userAddress = new UserAddressContract();
            userAddress.UserID = userID;
            userAddress.Address = p2pAddress;
            byte[] param = Serializer.GetInstance().Serialize<UserAddressContract>(userAddress);
            this.channel.GetBridge().Send(SetUserAddressAction, param);
        }

/// <summary>
/// 更新用户的Tag。
/// </summary>
/// <param name="userID">用户ID。第三方UserID</param>
/// <param name="tag">Tag数据</param>
public void SetUserTag(string userID, Byte[] tag)
{
    // Same pattern as SetUserAddress: the ID and the tag bytes are combined into one contract
    // before serializing.
    UserTagContract userBasisInfo = new UserTagContract();
    userBasisInfo.UserID = userID;
    userBasisInfo.Tag = tag;
    byte[] param = Serializer.GetInstance().Serialize<UserTagContract>(userBasisInfo);
    this.channel.GetBridge().Send(SetUserTagAction, param);
}
        /// <summary>
        /// 请求注销ApplicationServer。
        /// </summary>
        /// <param name="memberID"></param>
        public void UnregisterServer(string memberID)
        {
            // Sent as plain UTF-8 text, like the single-ID queries, rather than through the
            // serializer.
            byte[] param = System.Text.Encoding.UTF8.GetBytes(memberID);
            this.channel.GetBridge().Send(UnregisterServerAction, param);
        }

        public void SendNotice(string memberID)
        {
            byte[] param = System.Text.Encoding.UTF8.GetBytes(memberID);
            this.channel.GetBridge().Send(SendNoticeAction, param);
        }        

        public List<string> GetUserContacts(string memberID)
        {
           byte[] param = System.Text.Encoding.UTF8.GetBytes(memberID);
           byte[] ret = this.channel.GetBridge().InvokeFunction(GetUserContactsAction, param);
           return Serializer.GetInstance().Deserialize<List<string>>(ret, 0);
        }
    }
}
