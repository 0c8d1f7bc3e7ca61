using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using App.Authentication;
using CPF.Controls;
using CPF.Input;
using CPF.Threading;
using GALREDEX.ClientLinux;
using GALREDEX.ClientLinux.Tools;
using InformationHandling;
using Soltadex.Server.Chat;
using UserSessions;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Contracts;
using SOLTADEX.Passive;
using SOLTADEX.Passive.MultiChat;
using Telrorix.ChatRendering;
using Xunit;

namespace SOLTADEX.Tests
{
	// The message boxes print to the console, the UI loop and the product's token are the process's: these
	// tests run alone.
	[CollectionDefinition("Client app", DisableParallelization = true)]
	public class ClientAppCollection
	{
	}

	// The client's screens (008) through its own classes and the real manager, against the server wiring on
	// loopback; past the logon with the product's token, given in test code alone.
	[Collection("Client app")]
	public class ClientAppTests
	{
		// As 008's Program.Main sets them up (its pool's minimum lets the connection's bursts of work start at once).
		static ClientAppTests()
		{
			System.Threading.ThreadPool.SetMinThreads(50, 12);
			GlobalResourceManager.Initialize();
			Program.TestLogger = new ESBasic.Loggers.FileAgileLogger(AppDomain.CurrentDomain.BaseDirectory + "/AppLog.txt");
			RenderSettings.TtfResourceDirPath = "/usr/share/fonts/truetype/dejavu";
			RenderSettings.TextFontName = "DejaVuSansMono";
		}

		// The login goes to the address App.config gives; here the settings name the loopback server.
		private static void PointTheSettingsAt(LoopbackEngine server)
		{
			NameValueCollection settings = ConfigurationManager.AppSettings;
			typeof(NameObjectCollectionBase).GetField("_readOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, false);
			settings["ServerIP"] = "127.0.0.1";
			settings["SoltadexPort"] = server.Port.ToString();
		}

		// Members' clients as 008's Program runs one: the first login window runs the CPF stand-in's UI loop
		// (on a thread of its own here) and a login opens the main window as Program opens it; later members'
		// login windows show on the same loop. Closing the login windows at the end disposes their managers.
		internal sealed class Clients : IDisposable
		{
			public LoopbackEngine Server = LoopbackEngine.Conference();
			private ProductToken token = new ProductToken();
			private List<LoginWindow> logins = new List<LoginWindow>();
			public Dictionary<string, IMultimediaManager> Managers = new Dictionary<string, IMultimediaManager>();
			private Thread loop;

			public Clients()
			{
				PointTheSettingsAt(this.Server);
			}

			public MainWindow LogIn(string account)
			{
				IMultimediaManager manager = MultimediaManagerFactory.GetSingleton(true);
				this.Managers[account] = manager;
				LoginWindow login = new LoginWindow(new CustomizeHandler(), manager);
				login.loginSuccess += (ESBasic.CbGeneric<string>)Delegate.CreateDelegate(typeof(ESBasic.CbGeneric<string>), typeof(Program).GetMethod("Win_loginSuccess", BindingFlags.Static | BindingFlags.NonPublic));
				this.logins.Add(login);
				if (this.loop == null)
				{
					this.loop = new Thread(() => CPF.Application.Run(login));
					this.loop.Start();
					// Until the loop runs, the dispatcher runs what it is given on the caller's thread.
					bool onLoop = false;
					while (!onLoop)
					{
						Dispatcher.MainThread.Invoke(() => onLoop = Thread.CurrentThread == this.loop);
					}
				}
				MainWindow main = null;
				Dispatcher.MainThread.Invoke(() =>
				{
					login.Show();
					Program.MultimediaManager = manager;
					Program.MainWindow = null;
					Enter(login, "R001", account);
					main = Program.MainWindow;
				});
				return main;
			}

			public void Dispose()
			{
				foreach (LoginWindow login in Enumerable.Reverse(this.logins))
				{
					Dispatcher.MainThread.Invoke(login.Close);
				}
				if (this.loop != null)
				{
					this.loop.Join();
				}
				this.token.Dispose();
				this.Server.Dispose();
			}
		}

		// Runs the check on the UI loop until it holds, for at most five seconds.
		internal static void Eventually(Func<bool> check, string what)
		{
			bool holds = false;
			for (DateTime end = DateTime.Now.AddSeconds(5); !holds && DateTime.Now < end; Thread.Sleep(20))
			{
				Dispatcher.MainThread.Invoke(() => holds = check());
			}
			Assert.True(holds, what);
		}

		private static string Console(Action action)
		{
			TextWriter old = System.Console.Out;
			StringWriter writer = new StringWriter();
			System.Console.SetOut(writer);
			try
			{
				action();
			}
			finally
			{
				System.Console.SetOut(old);
			}
			return writer.ToString();
		}

		internal static void Click(CPF.UIElement element)
		{
			element.RaiseEvent("MouseDown", new MouseButtonEventArgs(new CPF.Drawing.Point(1, 1)));
		}

		private static void Enter(LoginWindow window, string room, string account)
		{
			window.FindPresenterByName<ElTextBox>("roomNumber").Text = room;
			window.FindPresenterByName<ElTextBox>("loginId").Text = account;
			window.FindPresenterByName<ElTextBox>("loginPassword").Text = "pw";
			typeof(LoginWindow).GetMethod("Login_Btn_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, null);
		}

		private static void Login(IMultimediaManager manager, string room, string account, List<string> entered)
		{
			LoginWindow window = new LoginWindow(new CustomizeHandler(), manager);
			window.loginSuccess += entered.Add;
			window.Show();
			Enter(window, room, account);
		}

		[Fact]
		public void TheLoginWindowIgnoresABlankRoomAndTellsOfATooLongAccount()
		{
			App.Multimedia.MultimediaManager manager = new App.Multimedia.MultimediaManager();
			List<string> entered = new List<string>();

			string shown = Console(() => Login(manager, "  ", "aa03", entered));
			Assert.DoesNotContain("登录", shown);

			shown = Console(() => Login(manager, "R001", new string('a', 22), entered));
			Assert.Contains("登录账号的长度不能超过21", shown);

			// Neither got as far as the manager's settings.
			Assert.Equal(new System.Drawing.Size(320, 240), manager.CameraVideoSize);
			Assert.Empty(entered);
		}

		[Fact]
		public void ARefusedLoginShowsTheServersReasonAndStaysOnTheLoginWindow()
		{
			using (LoopbackEngine engine = LoopbackEngine.Conference())
			{
				PointTheSettingsAt(engine);
				App.Multimedia.MultimediaManager manager = new App.Multimedia.MultimediaManager();
				List<string> entered = new List<string>();

				string shown = Console(() => Login(manager, "R001", "aa03", entered));

				// The client holds no product key, so the server refuses the logon with its reason, which the
				// manager's Initialize throws and the window shows.
				Assert.StartsWith(Resources.ResourceStringDecoder.DecodeResourceString(20094) + " - ", shown);
				Assert.Contains("MultimediaManager.Initialize", shown);
				Assert.Empty(entered);
				Assert.False(engine.Users.IsUserOnLine("aa03"));
			}
		}

		internal static MultiVideoChatContainer Video(MainWindow window)
		{
			return window.FindPresenterByName<MultiVideoChatContainer>("multiVideoChatContainer1");
		}

		private static string Count(MainWindow window)
		{
			return Video(window).FindPresenterByName<Label>("skinLabel_totalNum").Text;
		}

		// The members whose tiles a window shows, in the grid and in the strip under it.
		private static IEnumerable<string> Tiles(MainWindow window)
		{
			MultiVideoChatContainer video = Video(window);
			return video.FindPresenterByName<AutoScaleContainer>("cameraViewbox").FlowLayoutPanel.Children.OfType<VideoPanel>().Select(p => p.MemberID)
				.Concat(video.FindPresenterByName<WrapPanel>("flowLayoutPanel2").Children.OfType<VideoHidePanel>().Select(p => p.MemberID)).OrderBy(m => m);
		}

		[Fact]
		public void ALoginOpensTheMainWindowWhoseGridGainsAndLosesAMembersTile()
		{
			using (Clients clients = new Clients())
			{
				MainWindow ann = clients.LogIn("aa01");

				// The window joined the room and asked for its settings: the server made the first member its
				// moderator, and the video container shows him once the answer is in.
				Assert.NotNull(ann);
				Eventually(() => Video(ann).FindPresenterByName<Label>("skinLabel_userID").Text == "aa01", "no room settings");
				Assert.Equal(new[] { "aa01" }, Dispatch(() => Tiles(ann).ToList()));
				Assert.Equal("1", Dispatch(() => Count(ann)));

				MainWindow bob = clients.LogIn("bob");
				Eventually(() => Count(ann) == "2", "bob's joining not counted");
				Assert.Equal(new[] { "aa01", "bob" }, Dispatch(() => Tiles(ann).ToList()));
				Eventually(() => Count(bob) == "2", "bob does not count ann");

				// bob's window closes: it disposes his manager (and ends his program).
				clients.Managers["bob"].Dispose();
				Eventually(() => Count(ann) == "1", "bob's leaving not counted");
				Assert.Equal(new[] { "aa01" }, Dispatch(() => Tiles(ann).ToList()));
			}
		}

		internal static T Dispatch<T>(Func<T> read)
		{
			T value = default(T);
			Dispatcher.MainThread.Invoke(() => value = read());
			return value;
		}

		[Fact]
		public void TheCameraMicrophoneAndSpeakerTogglesChangeTheManagersOutputs()
		{
			using (Clients clients = new Clients())
			{
				MainWindow ann = clients.LogIn("aa01");
				IMultimediaManager manager = clients.Managers["aa01"];
				Eventually(() => Video(ann).FindPresenterByName<Label>("skinLabel_userID").Text == "aa01", "no room settings");
				Assert.Equal(new[] { true, true, false }, new[] { manager.OutputVideo, manager.OutputAudio, manager.Mute });

				Dispatcher.MainThread.Invoke(() =>
				{
					Click(Video(ann).FindPresenterByName<Picture>("skinCheckBox_camera"));
					Click(Video(ann).FindPresenterByName<Picture>("skinCheckBox_mic"));
					Click(Video(ann).FindPresenterByName<Picture>("skinCheckBox_speaker"));
				});

				Assert.Equal(new[] { false, false, true }, new[] { manager.OutputVideo, manager.OutputAudio, manager.Mute });
			}
		}

		[Fact]
		public void ATextWithAnEmotionTypedInOneWindowReachesTheOthers()
		{
			using (Clients clients = new Clients())
			{
				MainWindow ann = clients.LogIn("aa01");
				MainWindow bob = clients.LogIn("bob");
				TextChatContainer annChat = ann.FindPresenterByName<TextChatContainer>("textChatContainer1");
				TextChatContainer bobChat = bob.FindPresenterByName<TextChatContainer>("textChatContainer1");

				// ann types, picks the second emotion and sends.
				Dispatcher.MainThread.Invoke(() =>
				{
					annChat.InputBox.Text = "hi";
					Click(annChat.EmotionPanel.Children[1]);
					Click(annChat.FindPresenterByName<Button>("sendButton"));
					Assert.Equal("", annChat.InputBox.Text);
				});

				global::ChatUi.ChatRenderer render = (global::ChatUi.ChatRenderer)bobChat.ChatRender;
				Func<global::EmotionChatItems.EmotionChatItem> received = () => render.GetItemLayout().GetItems().OfType<global::EmotionChatItems.EmotionChatItem>().SingleOrDefault(i => !i.IsMe);
				Eventually(() => received() != null, "nothing reached bob");
				global::EmotionChatItems.EmotionChatItem item = Dispatch(received);
				Assert.Equal("hi[001]", item.GetRichText());
				// The code is the second emotion image, drawn in its place.
				Dictionary<uint, uint> emotions = (Dictionary<uint, uint>)typeof(global::EmotionChatItems.EmotionChatItem).GetField("emotionMap", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(item);
				Assert.Equal(new Dictionary<uint, uint> { { 2, 1 } }, emotions);
				Dispatcher.MainThread.Invoke(() => bobChat.ChatRender.Render(CPF.Drawing.DrawingContext.FromBitmap(new CPF.Drawing.Bitmap(300, 520))));
			}
		}
	}
}
