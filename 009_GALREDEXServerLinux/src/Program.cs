/*
 * Starts the server on the port taken from app settings and logs each connect and disconnect to
 * the console. It then hands the server to CustomizeInfoHandler, which relays the custom messages.
 * A startup exception, such as a missing or non-numeric port setting, is printed rather than
 * rethrown.
 */
using System;
using System.Configuration;
using ESBasic;
using ESBasic.Loggers;
using SOLTADEX.Server;
using SOLTADEX.Contracts;


namespace GALREDEX.ServerLinux
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                SOLTADEX.GlobalUtil.SetAuthorizedUser("FreeUser","");
                IMultimediaServer server= null;
                server = SOLTADEX.Server.MultimediaServerFactory.CreateMultimediaServer(int.Parse(ConfigurationManager.AppSettings["SoltadexPort"]), null, null, false, null);

                server.UserConnected += MultimediaServer_UserConnected;
                server.UserDisconnected += MultimediaServer_UserDisconnected;

                // Initialize makes the handler's event subscriptions, so messages raised before
                // this call are not handled.
                CustomizeInfoHandler handler = new CustomizeInfoHandler();
                handler.Initialize(server);

                Console.WriteLine(string.Format("{0}：GALREDEX.ServerLinux 成功启动！", DateTime.Now));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

        }

        private static void MultimediaServer_UserDisconnected(string userID)
        {
            Console.WriteLine(string.Format("{0}：{1} 下线。", DateTime.Now, userID));
        }

        private static void MultimediaServer_UserConnected(string userID)
        {
            Console.WriteLine(string.Format("{0}：{1} 上线。", DateTime.Now, userID));
        }
    }
}
