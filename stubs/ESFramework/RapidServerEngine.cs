// Stand-in: the communication framework's server engine names that 001's demo calls; written from 001's calls only.
// The engine is 004's own (ClientNetwork.ChatClient): these names hand each call on to it, its user manager and
// its contacts controller.
using ClientNetwork;
using ESBasic;
using ESFramework.Server.UserManagement;
using ESPlus.Application.Basic.Server;
using ESPlus.Application.Contacts.Server;
using ESPlus.Application.CustomizeInfo;
using UserSessions;

namespace ESPlus.Rapid
{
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

		public IUserManager UserManager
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
