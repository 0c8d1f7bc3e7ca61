/*
 * Client-side proxy for user and server management held on the server. Each call encodes its
 * arguments and passes them to the injected transport's channel manager under a numeric code: a
 * single ID goes as UTF-8 bytes, and objects and lists go through the shared Serializer. Query
 * calls wait for a byte reply that is decoded back into the result, while Send calls are one-way
 * and return nothing. Connection events are raised only through the two internal Raise methods,
 * and SetTransport must run before any call.
 */
using SOLTADEX.Communication.Platform.Core;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using System;
using System.Collections.Generic;
using System.Text;
using ESBasic;
using PropertySerialization;
namespace UserServiceClient
{
	internal class ServerUserClient : Contracts2.IUserNotifier, ServerClients.IOnlineUserRegistry, UserManagement2.IUserManager
	{
		private Transports.FileTransferService transport;

		/// <summary>
		/// Multicast delegate grown by AddOnlineUserListHandler and shrunk by
		/// RemoveOnlineUserListHandler; it stays null until the first handler is added.
		/// </summary>
		private CbGeneric<string> onlineUserListHandler;

		public event CbGeneric<string, string> UserDisconnected;

		public event CbGeneric<string, string> UserConnected;

		public void SetTransport(Transports.FileTransferService fileTransferService)
		{
			transport = fileTransferService;
		}

		internal void RaiseUserConnected(string userID, string info)
		{
			// The null check keeps a raise with no subscribers from throwing.
			if (UserConnected != null)
			{
				UserConnected(userID, info);
			}
		}

		internal void RaiseUserDisconnected(string userID, string info)
		{
			if (UserDisconnected != null)
			{
				UserDisconnected(userID, info);
			}
		}

		public int UserCount
		{
			get
			{
				byte[] array = transport.GetChannelManager().Query(115, null);
				// The reply is read as a raw four-byte integer in the machine's byte order, not
				// through the Serializer; a reply shorter than four bytes makes BitConverter
				// throw.
				return BitConverter.ToInt32(array, 0);
			}
		}

		public void AddOnlineUserListHandler(CbGeneric<string> handler)
		{
			onlineUserListHandler = (CbGeneric<string>)Delegate.Combine(onlineUserListHandler, handler);
		}

		public void RemoveOnlineUserListHandler(CbGeneric<string> handler)
		{
			// Delegate.Remove takes out the last matching registration and leaves the list
			// unchanged if the handler was never added. Removing the only handler sets the field
			// back to null.
			onlineUserListHandler = (CbGeneric<string>)Delegate.Remove(onlineUserListHandler, handler);
		}

		public AcmsBaseInfo GetServerInfo()
		{
			byte[] data = transport.GetChannelManager().Query(101, null);
			return Serializer.GetInstance().Deserialize<AcmsBaseInfo>(data, 0);
		}

		public List<string> GetOnlineUserList()
		{
			byte[] data = transport.GetChannelManager().Query(111, null);
			return Serializer.GetInstance().Deserialize<List<string>>(data, 0);
		}

		public UserData GetUserData(string userID)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(userID);
			byte[] data = transport.GetChannelManager().Query(112, bytes);
			UserData result = Serializer.GetInstance().Deserialize<UserData>(data, 0);
			return result;
		}

		public bool IsServerOnline(string serverID)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(serverID);
			byte[] data = transport.GetChannelManager().Query(102, bytes);
			// This reply is read with BitConverter from its first byte, unlike IsUserOnLine, which
			// runs its reply through the Serializer. Each reader must match how the server encodes
			// the answer for that code.
			bool result = BitConverter.ToBoolean(data, 0);
			return result;
		}

		public bool IsUserOnLine(string userID)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(userID);
			byte[] data = transport.GetChannelManager().Query(113, bytes);
			bool result = Serializer.GetInstance().Deserialize<bool>(data, 0);
			return result;
		}

		public void RegisterServer(ApplicationServerInfo serverInfo)
		{
			byte[] data = Serializer.GetInstance().Serialize<ApplicationServerInfo>(serverInfo);
			transport.GetChannelManager().Send(103, data);
		}

		public void wyHGqWCgGHw(UserData userData)
		{
			byte[] data = Serializer.GetInstance().Serialize<UserData>(userData);
			transport.GetChannelManager().Send(104, data);
		}

		public void wyHGqWCgGHw(List<UserData> userDataList)
		{
			byte[] data = Serializer.GetInstance().Serialize<List<UserData>>(userDataList);
			transport.GetChannelManager().Send(105, data);
		}

		public List<string> QueryUserStatuses(IEnumerable<string> userIDs)
		{
			// The IDs are copied into a List<string> because that is the type serialized; the
			// sequence is enumerated once here.
			byte[] data = Serializer.GetInstance().Serialize<List<string>>(new List<string>(userIDs));
			byte[] arg = transport.GetChannelManager().Query(114, data);
			return Serializer.GetInstance().Deserialize<List<string>>(arg, 0);
		}

		public void UpdateUserAddress(string userID, P2PAddress address)
		{
			UserAddressContract userAddressContract = new UserAddressContract();
			userAddressContract.UserID = userID;
			userAddressContract.Address = address;
			byte[] data = Serializer.GetInstance().Serialize<UserAddressContract>(userAddressContract);
			transport.GetChannelManager().Send(106, data);
		}

		public void UpdateUserTag(string userID, byte[] tag)
		{
			UserTagContract userTagContract = new UserTagContract();
			userTagContract.UserID = userID;
			userTagContract.Tag = tag;
			byte[] data = Serializer.GetInstance().Serialize<UserTagContract>(userTagContract);
			transport.GetChannelManager().Send(107, data);
		}

		public void UnregisterServer(string serverID)
		{
			byte[] data = Encoding.UTF8.GetBytes(serverID);
			transport.GetChannelManager().Send(108, data);
		}

		public void DisconnectUser(string userID)
		{
			byte[] data = Encoding.UTF8.GetBytes(userID);
			transport.GetChannelManager().Send(109, data);
		}

		public List<string> GetUserTags(string userID)
		{
			byte[] data = Encoding.UTF8.GetBytes(userID);
			byte[] arg = transport.GetChannelManager().Query(117, data);
			return Serializer.GetInstance().Deserialize<List<string>>(arg, 0);
		}
	}
}
