// Stand-in: the communication framework's server-side names that 001's demo calls; written from 001's calls only.
// Each hands on to 004's own engine and classes (licence state, authenticator, connection host, user manager,
// contacts registry); no second engine.
using Authentication;
using ESBasic;
using ESFramework.Server.UserManagement;
using ESPlus.Application.Basic.Server;
using ESPlus.Application.Contacts.Server;
using ESPlus.Application.CustomizeInfo;
using InformationHandling;
using OnlineUsers;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Plus.Application.Contacts;
using UserSessions;

namespace ESPlus
{
	public static class GlobalUtil
	{
		/// <summary>
		/// Stores the licensee where 004's licence checks read it; it grants nothing.
		/// </summary>
		public static void SetAuthorizedUser(string user, string key)
		{
			SOLTADEX.GlobalUtil.SetAuthorizedUser(user, key);
		}
	}
}

namespace ESPlus.Application.Basic.Server
{
	/// <summary>
	/// The application's logon check, asked by the engine for each user that logs on.
	/// </summary>
	public interface IBasicHandler
	{
		bool VerifyUser(string systemToken, string userID, string password, out string failureCause);
	}

	/// <summary>
	/// Hands the engine's logon check (004's IAuthenticator) to the application's handler.
	/// </summary>
	internal class BasicHandlerAuthenticator : IAuthenticator
	{
		private IBasicHandler basicHandler;

		public BasicHandlerAuthenticator(IBasicHandler basicHandler)
		{
			this.basicHandler = basicHandler;
		}

		public bool VerifyUser(string clientType, string userID, string password, out string failureCause)
		{
			return this.basicHandler.VerifyUser(clientType, userID, password, out failureCause);
		}

		/// <summary>
		/// The framework's handler answers no query before logon.
		/// </summary>
		public string BuildReply(SOLTADEX.Communication.Basic.AgileIPE clientAddress, int queryType, string content)
		{
			return null;
		}
	}
}

namespace ESPlus.Application.CustomizeInfo
{
	/// <summary>
	/// The application's handler of customised information and queries.
	/// </summary>
	public interface ICustomizeHandler
	{
		void HandleInformation(string sourceUserID, int informationType, byte[] info);

		byte[] HandleQuery(string sourceUserID, int informationType, byte[] info);
	}

	/// <summary>
	/// Hands the engine's connection host (004's IConnectionHost) to the application's handler.
	/// </summary>
	internal class CustomizeHandlerHost : IConnectionHost
	{
		private ICustomizeHandler customizeHandler;

		public CustomizeHandlerHost(ICustomizeHandler customizeHandler)
		{
			this.customizeHandler = customizeHandler;
		}

		public void HandleInformation(string sourceID, int informationType, byte[] info)
		{
			this.customizeHandler.HandleInformation(sourceID, informationType, info);
		}

		public byte[] HandleQuery(string sourceID, int informationType, byte[] info)
		{
			return this.customizeHandler.HandleQuery(sourceID, informationType, info);
		}
	}
}

namespace ESPlus.Application.Contacts.Server
{
	/// <summary>
	/// Whether the engine tells a user's contacts when the user comes online and goes offline.
	/// </summary>
	public interface IContactsController
	{
		bool ContactsConnectedNotifyEnabled { set; }

		bool ContactsDisconnectedNotifyEnabled { set; }
	}

	/// <summary>
	/// Contacts for the contacts controller: every online user is everyone's contact (004's OnlineUserService).
	/// </summary>
	public class DefaultContactsManager
	{
		internal OnlineUserService Registry = new OnlineUserService();

		public ESFramework.Server.UserManagement.IUserManager UserManager
		{
			set { this.Registry.SetUserSource(((UserManagerOfEngine)value).Manager); }
		}
	}

	/// <summary>
	/// The engine's own contacts controller under the framework's names: the switches are its switches.
	/// </summary>
	internal class ContactsControllerOfEngine : IContactsController
	{
		private MediaEngineHandle contactsController;

		public ContactsControllerOfEngine(IMediaEngine contactsController)
		{
			this.contactsController = (MediaEngineHandle)contactsController;
		}

		public bool ContactsConnectedNotifyEnabled
		{
			set { this.contactsController.ContactsConnectedNotifyEnabled = value; }
		}

		public bool ContactsDisconnectedNotifyEnabled
		{
			set { this.contactsController.ContactsDisconnectedNotifyEnabled = value; }
		}
	}
}

namespace ESFramework.Server.UserManagement
{
	/// <summary>
	/// What the engine does when a user logs on again while still online: ForceNew drops the old connection.
	/// </summary>
	public enum RelogonMode
	{
		ForceNew
	}

	/// <summary>
	/// The engine's online users: its relogon mode and its events of users coming and going.
	/// </summary>
	public interface IUserManager
	{
		RelogonMode RelogonMode { set; }

		event CbGeneric<UserData> SomeOneConnected;

		event CbGeneric<UserData, DisconnectReason> SomeOneDisconnected;
	}

	/// <summary>
	/// The engine's own user manager under the framework's names: its events are the engine's events.
	/// </summary>
	internal class UserManagerOfEngine : IUserManager
	{
		internal UserSessionManager Manager;

		public UserManagerOfEngine(UserSessionManager manager)
		{
			this.Manager = manager;
		}

		/// <summary>
		/// ForceNew, the one mode the framework names, is the engine's ReplaceOld.
		/// </summary>
		public RelogonMode RelogonMode
		{
			set { this.Manager.ServerMode = ServerMode.ReplaceOld; }
		}

		public event CbGeneric<UserData> SomeOneConnected
		{
			add { this.Manager.SomeOneConnected += value; }
			remove { this.Manager.SomeOneConnected -= value; }
		}

		public event CbGeneric<UserData, DisconnectReason> SomeOneDisconnected
		{
			add { this.Manager.SomeOneDisconnected += value; }
			remove { this.Manager.SomeOneDisconnected -= value; }
		}
	}
}

namespace ESPlus.Rapid
{
	public interface IRapidServerEngine
	{
		event CbGeneric<string, int, byte[], string> MessageReceived;

		DefaultContactsManager ContactsManager { set; }

		ESFramework.Server.UserManagement.IUserManager UserManager { get; }

		IContactsController ContactsController { get; }

		int Port { get; }

		void Initialize(int port, ICustomizeHandler customizeHandler, IBasicHandler basicHandler);
	}
}
