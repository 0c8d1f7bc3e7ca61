using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using App.Authentication;
using CPF.Controls;
using CPF.Input;
using GALREDEX.ClientLinux;
using GALREDEX.ClientLinux.Tools;
using InformationHandling;
using Soltadex.Server.Chat;
using UserSessions2;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Contracts;
using SOLTADEX.Passive;
using SOLTADEX.Passive.MultiChat;
using Telrorix.ChatRendering;
using Xunit;

namespace SOLTADEX.Tests
{
	// The message boxes print to the console and the UI helpers run on the caller's thread while no UI loop
	// runs: these tests run alone.
	[CollectionDefinition("Client app", DisableParallelization = true)]
	public class ClientAppCollection
	{
	}

	// The client's screens (008) through its own classes. The login goes to the server wiring on loopback; past
	// the logon the manager's path to the server is blocked (its queries go to a destination the server does
	// not take as itself), so the screens behind it get a manager that records what they ask of it and hands
	// them what the server would send.
	[Collection("Client app")]
	public class ClientAppTests
	{
		// A recording stand-in of an interface: properties keep what is set, events keep their handlers,
		// calls are listed; Answers gives a method's result.
		public class Recorder : DispatchProxy
		{
			public Dictionary<string, object> Values = new Dictionary<string, object>();
			public Dictionary<string, Func<object[], object>> Answers = new Dictionary<string, Func<object[], object>>();
			public List<Tuple<string, object[]>> Calls = new List<Tuple<string, object[]>>();

			protected override object Invoke(MethodInfo method, object[] args)
			{
				string name = method.Name;
				Func<object[], object> answer;
				if (this.Answers.TryGetValue(name, out answer))
				{
					this.Calls.Add(Tuple.Create(name, args));
					return answer(args);
				}
				object value;
				if (name.StartsWith("get_"))
					return this.Values.TryGetValue(name.Substring(4), out value) ? value : null;
				if (name.StartsWith("add_") || name.StartsWith("remove_"))
				{
					string key = "+" + name.Substring(name.IndexOf('_') + 1);
					this.Values.TryGetValue(key, out value);
					this.Values[key] = name.StartsWith("add_") ? Delegate.Combine((Delegate)value, (Delegate)args[0]) : Delegate.Remove((Delegate)value, (Delegate)args[0]);
					return null;
				}
				if (name.StartsWith("set_"))
					this.Values[name.Substring(4)] = args[0];
				this.Calls.Add(Tuple.Create(name, args));
				return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
			}

			public void Raise(string evt, params object[] args)
			{
				((Delegate)this.Values["+" + evt]).DynamicInvoke(args);
			}

			public List<object[]> CallsOf(string name)
			{
				return this.Calls.Where(c => c.Item1 == name).Select(c => c.Item2).ToList();
			}
		}

		// A member's manager: its group is the room's chat session as the entrance's Join hands it.
		private class Member
		{
			public IMultimediaManager Manager = DispatchProxy.Create<IMultimediaManager, Recorder>();
			public IChatGroupEntrance Entrance = DispatchProxy.Create<IChatGroupEntrance, Recorder>();
			public GroupChat.ChatSession Room;
			public MainWindow Window;

			public Member(string userID, params string[] others)
			{
				this.Room = new GroupChat.ChatSession(userID, "R001", ChatType.Video, others.ToList());
				Recorder entrance = (Recorder)(object)this.Entrance;
				entrance.Answers["Join"] = args => this.Room;
				entrance.Answers["CreateChatUnit"] = args => new ChatUnits.VideoChatUnit((string)args[0], ChatType.Video);
				this.Recorder.Values["CurrentUserID"] = userID;
				this.Recorder.Values["ChatGroupEntrance"] = this.Entrance;
				this.Window = new MainWindow("R001", this.Manager);
				this.Window.Show();
			}

			public Recorder Recorder { get { return (Recorder)(object)this.Manager; } }
		}

		static ClientAppTests()
		{
			GlobalResourceManager.Initialize();
			RenderSettings.TtfResourceDirPath = "/usr/share/fonts/truetype/dejavu";
			RenderSettings.TextFontName = "DejaVuSansMono";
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

		private static void Click(CPF.UIElement element)
		{
			element.RaiseEvent("MouseDown", new MouseButtonEventArgs(new CPF.Drawing.Point(1, 1)));
		}

		private static LoginWindow Login(IMultimediaManager manager, string room, string account, List<string> entered)
		{
			LoginWindow window = new LoginWindow(new CustomizeHandler(), manager);
			window.loginSuccess += entered.Add;
			window.Show();
			window.FindPresenterByName<ElTextBox>("roomNumber").Text = room;
			window.FindPresenterByName<ElTextBox>("loginId").Text = account;
			window.FindPresenterByName<ElTextBox>("loginPassword").Text = "pw";
			typeof(LoginWindow).GetMethod("Login_Btn_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, null);
			return window;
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

		// The login goes to the address App.config gives; here the settings name the loopback server.
		[Fact]
		public void ARefusedLoginShowsTheServersReasonAndStaysOnTheLoginWindow()
		{
			ChatSessionHandler chat = new ChatSessionHandler();
			using (LoopbackEngine engine = new LoopbackEngine(new CompositeConnectionHost(chat), users => { UserVerifierAdapter a = new UserVerifierAdapter(); a.Initialize(null, users, new ESBasic.Loggers.EmptyAgileLogger()); return a; }, ServerMode.ReplaceOld))
			{
				new GALREDEX.ServerLinux.CustomizeInfoHandler().Initialize(LoopbackEngine.ServerBehindTheCheck(engine, chat));
				NameValueCollection settings = ConfigurationManager.AppSettings;
				typeof(NameObjectCollectionBase).GetField("_readOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, false);
				settings["ServerIP"] = "127.0.0.1";
				settings["SoltadexPort"] = engine.Port.ToString();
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

		// The video container holds the whiteboard control, whose toolbar reads a menu border from the hidden
		// strings as a Thickness; the token does not parse, so the main window stops there.
		[Fact]
		public void TheMainWindowStopsAtTheWhiteboardToolbarsBorder()
		{
			FormatException e = Assert.Throws<FormatException>(() => new Member("aa01"));
			Assert.Contains(Localization.ResourceCipher.ReadEmbeddedString(6346), e.Message);
		}

		// The room's chat panel as the main window sets it up, in a window of its own.
		private static TextChatContainer ChatPanel(string userID, out Recorder recorder)
		{
			IMultimediaManager manager = DispatchProxy.Create<IMultimediaManager, Recorder>();
			recorder = (Recorder)(object)manager;
			recorder.Values["CurrentUserID"] = userID;
			TextChatContainer chat = new TextChatContainer();
			Window window = new Window();
			window.Children.Add(chat);
			window.Show();
			chat.Initialize("R001", manager);
			return chat;
		}

		[Fact]
		public void ATextWithAnEmotionTypedInOnePanelReachesTheOthersPanel()
		{
			Recorder annManager, bobManager;
			TextChatContainer ann = ChatPanel("aa01", out annManager);
			TextChatContainer bob = ChatPanel("bob", out bobManager);

			// ann types, picks the second emotion and sends.
			ann.InputBox.Text = "hi";
			Click(ann.EmotionPanel.Children[1]);
			Click(ann.FindPresenterByName<Button>("sendButton"));
			object[] sent = annManager.CallsOf("SendCustomizedMessage").Last();
			Assert.Equal(new object[] { null, 0, "R001" }, new[] { sent[0], sent[1], sent[3] });
			Assert.Equal("", ann.InputBox.Text);

			// The server relays a room's text to the others with the room as its tag; the main window hands a
			// text of its room to its chat panel.
			bob.InsertMsg2ChatRoom(0, (byte[])sent[2]);

			global::ChatUi.ChatRenderer render = (global::ChatUi.ChatRenderer)bob.ChatRender;
			global::EmotionChatItems.EmotionChatItem item = render.GetItemLayout().GetItems().OfType<global::EmotionChatItems.EmotionChatItem>().Single();
			Assert.Equal("hi[001]", item.GetRichText());
			Assert.False(item.IsMe);
			// The code is the second emotion image, drawn in its place.
			Dictionary<uint, uint> emotions = (Dictionary<uint, uint>)typeof(global::EmotionChatItems.EmotionChatItem).GetField("emotionMap", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(item);
			Assert.Equal(new Dictionary<uint, uint> { { 2, 1 } }, emotions);
			bob.ChatRender.Render(CPF.Drawing.DrawingContext.FromBitmap(new CPF.Drawing.Bitmap(300, 520)));
		}
	}
}
