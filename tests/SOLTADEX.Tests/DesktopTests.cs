using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using CPF.Input;
using CPF.Platform;
using CPF.Threading;
using GALREDEX.ClientLinux;
using ESBasic.Loggers;
using PropertySerialization;
using SOLTADEX.Cpf;
using SOLTADEX.Passive;
using SOLTADEX.Passive.RemoteDesktop;
using Xunit;

namespace SOLTADEX.Tests
{
	// The desktop on the X display (.ci/run starts Xvfb and sets DISPLAY): what the owner captures and the input
	// he plays on it, and a viewer's side between two members logged on to the loopback server. The display's
	// pointer and the product's token are the process's: these tests run alone.
	[Collection("Client app")]
	public class DesktopTests
	{
		[DllImport("libX11.so.6")]
		private static extern IntPtr XOpenDisplay(string name);

		[DllImport("libX11.so.6")]
		private static extern IntPtr XDefaultRootWindow(IntPtr display);

		[DllImport("libX11.so.6")]
		private static extern int XDisplayWidth(IntPtr display, int screen);

		[DllImport("libX11.so.6")]
		private static extern int XDisplayHeight(IntPtr display, int screen);

		[DllImport("libX11.so.6")]
		private static extern bool XQueryPointer(IntPtr display, IntPtr window, out IntPtr root, out IntPtr child, out int rootX, out int rootY, out int x, out int y, out uint mask);

		[DllImport("libX11.so.6")]
		private static extern int XQueryKeymap(IntPtr display, byte[] keys);

		[DllImport("libX11.so.6")]
		private static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);

		private static readonly IntPtr display;

		static DesktopTests()
		{
			// As the client (008) starts: the Linux platform reports the screens, the UI helper hands them on.
			CPF.Application.Initialize((OperatingSystemType.Linux, new CPF.Linux.LinuxPlatform(), new CPF.Skia.SkiaDrawingFactory()));
			GlobalUtil.SetPaintHelper(SOLTADEX.Cpf.CpfPaintHelper.Singleton);
			display = XOpenDisplay(null);
			Assert.True(display != IntPtr.Zero, "no X display (DISPLAY=" + Environment.GetEnvironmentVariable("DISPLAY") + ")");
		}

		private static Point Pointer()
		{
			uint buttons;
			return Pointer(out buttons);
		}

		private static Point Pointer(out uint buttons)
		{
			IntPtr root, child;
			int x, y, wx, wy;
			XQueryPointer(display, XDefaultRootWindow(display), out root, out child, out x, out y, out wx, out wy, out buttons);
			return new Point(x, y);
		}

		private static bool LeftButtonDown()
		{
			uint buttons;
			Pointer(out buttons);
			return (buttons & 0x100) != 0;
		}

		private static bool KeyDown(char key)
		{
			byte[] keys = new byte[32];
			XQueryKeymap(display, keys);
			int code = XKeysymToKeycode(display, (IntPtr)key);
			return (keys[code / 8] & (1 << (code % 8))) != 0;
		}

		// The capturer DesktopController encodes from: frames of the whole display, at its size, showing the
		// colour drawn on it.
		[Fact]
		public void TheOwnersCapturerDeliversTheDisplayAtItsSizeWithWhatIsDrawnOnIt()
		{
			Process.Start("xsetroot", "-solid #C83214").WaitForExit();
			var capturer = new ScreenCapture.ScreenVideoCapturer(10, 0, null, 1f, new EmptyAgileLogger());
			BlockingCollection<byte[]> frames = new BlockingCollection<byte[]>();
			capturer.VideoCaptured += (frame, key) => frames.TryAdd((byte[])frame.Clone());
			Size size = new Size(XDisplayWidth(display, 0), XDisplayHeight(display, 0));
			try
			{
				capturer.StartVideo();
				byte[] image;
				Assert.True(frames.TryTake(out image, 5000));
				Assert.Equal(new Size(size.Width / 8 * 8, size.Height / 8 * 8), capturer.VideoSizeRevised);
				Assert.Equal(capturer.VideoSizeRevised.Width * capturer.VideoSizeRevised.Height * 4, image.Length);
				int middle = (image.Length / 8) * 4;
				Assert.Equal(new byte[] { 0x14, 0x32, 0xC8 }, new[] { image[middle], image[middle + 1], image[middle + 2] });
			}
			finally
			{
				capturer.StopVideo();
			}
		}

		// Input from one who has not joined the owner's desktop is dropped.
		[Fact]
		public void TheOwnerDropsInputFromOneWhoHasNotJoined()
		{
			var owner = new RemoteDesktopHost.DesktopController("ann", new Conferencing.Client.MeetingClient(null, ChannelMode.P2PDisabled, new EmptyAgileLogger()), null, 10, 6, 0, new Rectangle(64, 32, 512, 384), 1f, new EmptyAgileLogger());
			try
			{
				owner.OutputDesktop = false;
				owner.AddGuest("ann");
				Point before = Pointer();
				// A point of the region that would land away from where the pointer is.
				owner.HandleData("bob", 3, Serializer.GetInstance().Serialize(new MouseMoveContract(new Point(before.X == 164 ? 200 : 100, 100))));
				Thread.Sleep(200);
				Assert.Equal(before, Pointer());
			}
			finally
			{
				owner.Dispose();
			}
		}

		// ann shares a region off the display's corner; bob's viewer is 005's DesktopConnector in a window of the
		// region's size, on bob's manager, connected to ann's desktop through the server.
		private static readonly Rectangle Region = new Rectangle(64, 32, 512, 384);

		private static DesktopConnector Connect(IMultimediaManager ann, IMultimediaManager bob)
		{
			ann.DesktopRegion = Region;
			DesktopConnector viewer = new DesktopConnector();
			new CPF.Controls.Window { Width = Region.Width, Height = Region.Height, Children = { viewer } }.Show();
			viewer.Core.SetMultimediaManager(bob);
			BlockingCollection<ConnectResult> ended = new BlockingCollection<ConnectResult>();
			viewer.ConnectEnded += (owner, result) => ended.Add(result);
			viewer.BeginConnect("ann");
			ConnectResult connected;
			Assert.True(ended.TryTake(out connected, 5000), "bob's connecting did not end");
			Assert.Equal(ConnectResult.Succeed, connected);
			return viewer;
		}

		private static void Close(DesktopConnector viewer)
		{
			viewer.Disconnect();
			((CPF.Controls.Window)viewer.Root).Close();
		}

		[Fact]
		public void AViewerGetsTheOwnersFramesAtTheSharedSizeAndIsToldWhenTheShareStops()
		{
			Process.Start("xsetroot", "-solid #C83214").WaitForExit();
			using (LoopbackEngine server = LoopbackEngine.Conference())
			using (new ProductToken())
			using (IMultimediaManager ann = ManagerTests.LogOn(server, "ann"))
			using (IMultimediaManager bob = ManagerTests.LogOn(server, "bob"))
			{
				DesktopConnector viewer = Connect(ann, bob);
				BlockingCollection<byte[]> frames = new BlockingCollection<byte[]>();
				viewer.Core.NewFrameReceived += (owner, frame) => frames.TryAdd(frame);
				BlockingCollection<bool> outputs = new BlockingCollection<bool>();
				viewer.Core.OwnerOutputChanged += owner => outputs.Add(viewer.Core.OwnerOutput);
				try
				{
					byte[] image;
					Assert.True(frames.TryTake(out image, 5000), "no frame reached bob");
					Assert.Equal(Region.Size, viewer.Core.VideoSize);
					Assert.Equal(Region.Width * Region.Height * 4, image.Length);
					int middle = (image.Length / 8) * 4;
					Assert.All(new[] { 0x14 - image[middle], 0x32 - image[middle + 1], 0xC8 - image[middle + 2] }, d => Assert.InRange(d, -12, 12));

					ann.OutputDesktop = false;
					bool output;
					Assert.True(outputs.TryTake(out output, 5000), "bob was not told");
					Assert.False(output);
				}
				finally
				{
					Close(viewer);
				}
			}
		}

		// bob's pointer and keys, raised on the viewer's panel as CPF raises them, play on ann's display within
		// her region while she allows control; once she stops allowing it bob is told, and his input is refused.
		[Fact]
		public void AViewersInputReachesTheOwnersDisplayWhileControlIsAllowedAndIsRefusedAfter()
		{
			using (LoopbackEngine server = LoopbackEngine.Conference())
			using (new ProductToken())
			using (IMultimediaManager ann = ManagerTests.LogOn(server, "ann"))
			using (IMultimediaManager bob = ManagerTests.LogOn(server, "bob"))
			{
				DesktopConnector viewer = Connect(ann, bob);
				CPF.UIElement panel = (CPF.UIElement)viewer.VideoPanel.GetInnerPanel();
				BlockingCollection<bool> told = new BlockingCollection<bool>();
				viewer.Core.OwnerAllowControlChanged += owner => told.Add(viewer.Core.OwnerAllowControl);
				try
				{
					panel.RaiseEvent("MouseMove", new MouseEventArgs(new CPF.Drawing.Point(120, 45)));
					Assert.True(SpinWait.SpinUntil(() => Pointer() == new Point(184, 77), 3000), "pointer at " + Pointer());
					panel.RaiseEvent("MouseDown", new MouseButtonEventArgs(new CPF.Drawing.Point(10, 20)));
					Assert.True(SpinWait.SpinUntil(() => LeftButtonDown() && Pointer() == new Point(74, 52), 3000), "pointer at " + Pointer());
					panel.RaiseEvent("MouseUp", new MouseEventArgs(new CPF.Drawing.Point(10, 20)));
					Assert.True(SpinWait.SpinUntil(() => !LeftButtonDown(), 3000));
					panel.RaiseEvent("KeyDown", new KeyEventArgs(Keys.Q));
					Assert.True(SpinWait.SpinUntil(() => KeyDown('Q'), 3000));
					panel.RaiseEvent("KeyUp", new KeyEventArgs(Keys.Q));
					Assert.True(SpinWait.SpinUntil(() => !KeyDown('Q'), 3000));

					ann.AllowControlDesktop = false;
					bool allowed;
					Assert.True(told.TryTake(out allowed, 5000), "bob was not told");
					Assert.False(allowed);
					panel.RaiseEvent("MouseMove", new MouseEventArgs(new CPF.Drawing.Point(300, 200)));
					panel.RaiseEvent("KeyDown", new KeyEventArgs(Keys.Q));
					Thread.Sleep(300);
					Assert.Equal(new Point(74, 52), Pointer());
					Assert.False(KeyDown('Q'));
				}
				finally
				{
					Close(viewer);
				}
			}
		}

		// Through 008's main windows: ann's desktop switch (customised type 1, true then false, through the server)
		// opens her shared desktop in bob's window, connected to her desktop, and closes it.
		[Fact]
		public void AMembersDesktopSwitchOpensTheSharedDesktopInTheOthersWindowAndClosesIt()
		{
			using (ClientAppTests.Clients clients = new ClientAppTests.Clients())
			{
				MainWindow ann = clients.LogIn("aa01");
				MainWindow bob = clients.LogIn("bob");
				FieldInfo shown = typeof(MultiVideoChatContainer).GetField("bigDeskTopWindow", BindingFlags.Instance | BindingFlags.NonPublic);
				Func<BigDesktop> desktop = () => (BigDesktop)shown.GetValue(ClientAppTests.Video(bob));
				Action click = () => Dispatcher.MainThread.Invoke(() => ClientAppTests.Click(ClientAppTests.Video(ann).FindPresenterByName<CPF.Controls.Picture>("skinCheckBox_desk")));

				click();
				ClientAppTests.Eventually(() => desktop() != null && desktop().DesktopID == "aa01", "bob's window did not open ann's desktop");
				ClientAppTests.Eventually(() => clients.Managers["aa01"].GetGuests(MultimediaDeviceType.Desktop).SequenceEqual(new[] { "bob" }), "bob is not viewing ann's desktop");

				click();
				ClientAppTests.Eventually(() => desktop() == null, "bob's window did not close ann's desktop");
				ClientAppTests.Eventually(() => clients.Managers["aa01"].GetGuests(MultimediaDeviceType.Desktop).Count == 0, "bob still views ann's desktop");
			}
		}
	}
}
