/*
 * Starts a demo server that only logs activity to the console. Main sets a contacts manager on the
 * shared engine and initializes the engine on port 4530 with the customize and basic handlers. It
 * then gives the engine's user manager to the contacts manager and attaches handlers for received
 * messages, connects and disconnects. Any exception during setup is printed, and the console waits
 * for Enter.
 */
using System;


using ESPlus.Application.Basic.Server;
using ESPlus.Application.CustomizeInfo;
using ESPlus.Rapid;
using ESPlus.Application.Contacts.Server;

using ESFramework;
using ESFramework.Server;
using ESFramework.Server.UserManagement;


namespace ESFramework.NetCore.EntranceDemo.Server
{
    class Program
    {
        /// <summary>
        /// A single engine is created by the static initializer before Main runs, and Main uses it
        /// for the rest of the program.
        /// </summary>
        static IRapidServerEngine RapidServerEngine = RapidEngineFactory.CreateServerEngine();
        static void Main(string[] args)
        {
            try
            {
                ESPlus.GlobalUtil.SetAuthorizedUser("FreeUser", "");

                //自定义联系人数据
                DefaultContactsManager userContactsManager = new DefaultContactsManager();
                // The contacts manager is set before Initialize, but it only gets the engine's
                // UserManager after Initialize has run.
                RapidServerEngine.ContactsManager = userContactsManager;

                RapidServerEngine.Initialize(4530, new CustomizeHandler(), new BasicHandler());
                userContactsManager.UserManager = RapidServerEngine.UserManager;


                RapidServerEngine.ContactsController.ContactsConnectedNotifyEnabled = true; //启用“某某某上线”的提示消息
                RapidServerEngine.ContactsController.ContactsDisconnectedNotifyEnabled = true;  //启用“某某某下线”的提示消息
                RapidServerEngine.UserManager.RelogonMode = RelogonMode.ForceNew; //有同名的用户时，允许已经登录的用户连接中断，方便测试

                RapidServerEngine.MessageReceived += RapidServerEngine_MessageReceived;
                RapidServerEngine.UserManager.SomeOneConnected += UserManager_SomeOneConnected;
                RapidServerEngine.UserManager.SomeOneDisconnected += UserManager_SomeOneDisconnected;
                Console.WriteLine("Server启动成功，Port: " + RapidServerEngine.Port.ToString());
            }
            catch (System.Exception error)
            {
                // A failure during setup is only reported. ReadLine keeps the console open until
                // Enter is pressed, and then Main returns.
                Console.WriteLine("程序出现异常：" + error.Message);
                Console.ReadLine();

            }
        }

        static void UserManager_SomeOneDisconnected(UserData userData, DisconnectedType disconnectedType)
        {
            Console.WriteLine(string.Format("{0}断开连接！原因：{1}", userData.UserID, disconnectedType.ToString()));
        }

        static void UserManager_SomeOneConnected(UserData userData)
        {
            Console.WriteLine(userData.UserID + "已连接！");
        }

        /// <summary>
        /// Logs only the information type; the sender, payload bytes and tag are ignored.
        /// </summary>
        static void RapidServerEngine_MessageReceived(string sourceUserID, int informationType, byte[] info, string tag)
        {
            Console.WriteLine("收到MessageReceived消息号：" + informationType.ToString());
        }
    }   
}
