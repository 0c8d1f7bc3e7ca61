using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using CPF.Platform;
using ESBasic.Loggers;
using PropertySerialization;
using SOLTADEX.Passive;
using SOLTADEX.Passive.RemoteDesktop;
using Xunit;

namespace SOLTADEX.Tests
{
	// The desktop owner's side on the X display (.ci/run starts Xvfb and sets DISPLAY): what it captures, and
	// the viewers' input it plays on the display.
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
			var capturer = new ScreenCapture2.ScreenVideoCapturer(10, 0, null, 1f, new EmptyAgileLogger());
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

		// A viewer who joined the owner's desktop moves the owner's pointer within the shared region, clicks and
		// presses keys; input from one who has not joined is dropped.
		[Fact]
		public void TheOwnerPlaysAJoinedViewersMouseAndKeysOnTheDisplayAndDropsOthers()
		{
			var owner = new RemoteDesktopHost.DesktopController("ann", new Conferencing.Client.MeetingClient(null, ChannelMode.P2PDisabled, new EmptyAgileLogger()), null, 10, 6, 0, new Rectangle(64, 32, 512, 384), 1f, new EmptyAgileLogger());
			try
			{
				owner.OutputDesktop = false;
				owner.AddGuest("ann");
				var serializer = Serializer.GetInstance();
				owner.HandleData("ann", 3, serializer.Serialize(new MouseMoveContract(new Point(120, 45))));
				Assert.True(SpinWait.SpinUntil(() => Pointer() == new Point(184, 77), 2000), "pointer at " + Pointer());
				owner.HandleData("bob", 3, serializer.Serialize(new MouseMoveContract(new Point(300, 200))));
				Thread.Sleep(200);
				Assert.Equal(new Point(184, 77), Pointer());

				owner.HandleData("ann", 2, serializer.Serialize(new MousePressCommandContract(true, true, new Point(10, 20))));
				Assert.True(SpinWait.SpinUntil(() => LeftButtonDown() && Pointer() == new Point(74, 52), 2000), "pointer at " + Pointer());
				owner.HandleData("ann", 2, serializer.Serialize(new MousePressCommandContract(false, true, new Point(10, 20))));
				Assert.True(SpinWait.SpinUntil(() => !LeftButtonDown(), 2000));

				owner.HandleData("ann", 1, serializer.Serialize(new KeyboardCommandContract(true, 'Q')));
				Assert.True(SpinWait.SpinUntil(() => KeyDown('Q'), 2000));
				owner.HandleData("ann", 1, serializer.Serialize(new KeyboardCommandContract(false, 'Q')));
				Assert.True(SpinWait.SpinUntil(() => !KeyDown('Q'), 2000));
			}
			finally
			{
				owner.Dispose();
			}
		}
	}
}
