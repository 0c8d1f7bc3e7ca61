// Stand-in: the communication framework's server engine names that 001's demo calls; written from 001's calls only.
// The engine is 004's own (ClientNetwork.ChatClient): these names hand each call on to it and its user manager,
// contacts registry (OnlineUsers.OnlineUserService) and contacts controller.
using ClientNetwork;
using ESBasic;
using ESFramework.Server.UserManagement;
using ESPlus.Application.Basic.Server;
using ESPlus.Application.Contacts.Server;
using ESPlus.Application.CustomizeInfo;
using OnlineUsers;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using UserSessions2;

namespace ESPlus.Application.Contacts.Server
{
	/// <summary>
	/// Contacts for the contacts controller: every online user is everyone's contact.
	/// </summary>
	public class DefaultContactsManager
	{
		internal OnlineUserService Registry = new OnlineUserService();

		public ESFramework.Server.UserManagement.IUserManager UserManager
		{
			set { this.Registry.SetUserSource(((UserManagerOfEngine)value).Manager); }
		}
	}

	internal class ContactsControllerOfEngine : IContactsController
	{
		private IMediaEngine contactsController;

		public ContactsControllerOfEngine(IMediaEngine contactsController)
		{
			this.contactsController = contactsController;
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
	internal class UserManagerOfEngine : IUserManager
	{
		internal UserSessionManager Manager;

		public UserManagerOfEngine(UserSessionManager manager)
		{
			this.Manager = manager;
		}

		public RelogonMode RelogonMode
		{
			set { this.Manager.ServerMode = BZNg1SUSG40vBZskUWU.ServerMode.ReplaceOld; }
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

	public static class RapidEngineFactory
	{
		public static IRapidServerEngine CreateServerEngine()
		{
			return new RapidServerEngine();
		}
	}

	/// <summary>
	/// 004's server engine under the framework's names.
	/// </summary>
	internal class RapidServerEngine : IRapidServerEngine
	{
		private ChatClient engine = new ChatClient();
		private UserManagerOfEngine userManager;
		private ContactsControllerOfEngine contactsController;

		public event CbGeneric<string, int, byte[], string> MessageReceived
		{
			add { this.engine.MessageReceived += value; }
			remove { this.engine.MessageReceived -= value; }
		}

		public DefaultContactsManager ContactsManager
		{
			set { this.engine.SetActiveCredential(value.Registry); }
		}

		public ESFramework.Server.UserManagement.IUserManager UserManager
		{
			get { return this.userManager; }
		}

		public IContactsController ContactsController
		{
			get { return this.contactsController; }
		}

		public int Port
		{
			get { return this.engine.Port; }
		}

		public void Initialize(int port, ICustomizeHandler customizeHandler, IBasicHandler basicHandler)
		{
			this.engine.Initialize(port, new CustomizeHandlerHost(customizeHandler), new BasicHandlerAuthenticator(basicHandler));
			this.userManager = new UserManagerOfEngine((UserSessionManager)this.engine.GetConnectionInfo());
			this.contactsController = new ContactsControllerOfEngine(this.engine.GetAuthenticator());
		}
	}
}
