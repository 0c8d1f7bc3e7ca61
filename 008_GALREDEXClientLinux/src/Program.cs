/*
 * Starts a CPF desktop client on Windows or Linux and runs its login window. Before that it
 * registers the platforms with Skia drawing, raises the thread-pool minimum, initializes global
 * resources, creates a file logger and loads a bundled font. When login succeeds, the room ID and
 * the shared multimedia manager singleton go into a main window, which is kept in a static field
 * so other windows can reach it.
 */
using ESBasic;
using ESBasic.Loggers;
using Newtonsoft.Json;
using SOLTADEX.Passive;
using GALREDEX.ClientLinux.Tools;
using System;
using ESBasic.Helpers;
using CPF;
using CPF.Platform;
using CPF.Drawing;
using CPF.Controls;

namespace GALREDEX.ClientLinux
{
    public class Program
    {
        public static FileAgileLogger TestLogger;
        internal static IMultimediaManager MultimediaManager;

        public static MainWindow MainWindow;

        [STAThread]
        static void Main(string[] args)
        {
            Application.Initialize(
                (OperatingSystemType.Windows, new CPF.Windows.WindowsPlatform(), new CPF.Skia.SkiaDrawingFactory()),
                (OperatingSystemType.Linux, new CPF.Linux.LinuxPlatform(), new CPF.Skia.SkiaDrawingFactory()));

            System.Threading.ThreadPool.SetMinThreads(50, 12);

            GlobalResourceManager.Initialize();

            TestLogger = new FileAgileLogger(AppDomain.CurrentDomain.BaseDirectory + "/AppLog.txt");

            string fontDir = string.Format("{0}FontFamily{1}", AppDomain.CurrentDomain.BaseDirectory, ESBasic.Helpers.FileHelper.GetFilePathSeparatorChar());
            // The same font directory and family name go to chat rendering, so it draws with the
            // font loaded for the UI.
            Application.LoadFont(fontDir + "微软雅黑.ttf", "微软雅黑");

            Telrorix.ChatRendering.RenderSettings.TtfResourceDirPath = fontDir;
            Telrorix.ChatRendering.RenderSettings.TextFontName = "微软雅黑";

            MultimediaManager = MultimediaManagerFactory.GetSingleton();

            LoginWindow win = new LoginWindow(new CustomizeHandler(), MultimediaManager);
            win.loginSuccess += Win_loginSuccess;
            Application.Run(win);
       
        }

        /// <summary>
        /// Runs only after the login window raises loginSuccess, so MainWindow stays null until
        /// then.
        /// </summary>
        private static void Win_loginSuccess(string roomID)
        {
            MainWindow = new MainWindow(roomID, MultimediaManager);
            MainWindow.Show();
        }
    }
}
