using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using CPF.Controls;
using CPF.Input;
using SOLTADEX.Cpf;
using SOLTADEX.Paint;
using SOLTADEX.Passive;
using Xunit;

namespace SOLTADEX.Tests
{
	// The moderator's whiteboard between two members: each member's 005 WhiteBoardConnector (toolbar, canvas and
	// courseware panel over 004's DynamicWhiteBoardConnector) in a window, connected through his own manager to the
	// room's whiteboard on the loopback server (its paint relay and courseware handler as MultimediaServer2 joins them).
	[Collection("Client app")]
	public class WhiteboardTests
	{
		// As 008 sets them up (ClientAppTests: Program.Main's), and the CPF paint helper (the login window).
		static WhiteboardTests()
		{
			GlobalUtil.SetPaintHelper(CpfPaintHelper.Singleton);
			System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(ClientAppTests).TypeHandle);
		}

		internal sealed class Board : IDisposable
		{
			public IMultimediaManager Manager;
			public WhiteBoardConnector Connector = new WhiteBoardConnector { Size = CPF.SizeField.Fill };
			public Window Window = new Window { Width = 1024, Height = 768 };
			private string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "board-" + Guid.NewGuid().ToString("N"));

			public Board(LoopbackEngine server, string user)
			{
				this.Manager = ManagerTests.LogOn(server, user);
				// Each member's program keeps its coursewares in a folder of its own.
				this.Manager.CoursewaresRootPath = this.folder + "/";
				this.Window.Children.Add(this.Connector);
				this.Window.Show();
				this.Connector.SetMultimediaManager(this.Manager);
				this.Connector.ParentWindow = this.Window;
				using (ManualResetEventSlim ended = new ManualResetEventSlim())
				{
					ConnectResult result = ConnectResult.ExceptionOccured;
					this.Connector.ConnectEnded += (id, r) => { result = r; ended.Set(); };
					this.Connector.BeginConnect("R001");
					Assert.True(ended.Wait(10000), "no connect end");
					Assert.Equal(ConnectResult.Success, result);
				}
			}

			public ViewCanvas Canvas { get { return this.Connector.PageCanvas.Canvas(); } }
			public List<IView> Views { get { return this.Canvas.CurrentPage.GetAllViews(); } }
			public Courseware.CoursewarePanel Courseware { get { return this.Connector.FindPresenterByName<Courseware.CoursewarePanel>("PresenterName_WhiteboardThumb"); } }
			public PageNavigation.PageNavigator Pages { get { return this.Courseware.FindPresenterByName<PageNavigation.PageNavigator>("uiCanvas"); } }

			// The left button pressed on the canvas at the first point, moved through the others and released.
			public void Drag(Point from, params Point[] through)
			{
				Ui.Panels.PaintPanel panel = this.Connector.PageCanvas.DataView;
				panel.RaiseEvent("MouseDown", new MouseButtonEventArgs(new CPF.Drawing.Point(from.X, from.Y)));
				foreach (Point p in through)
				{
					panel.RaiseEvent("MouseMove", new MouseEventArgs(new CPF.Drawing.Point(p.X, p.Y), MouseButtonState.Pressed));
				}
				Point to = through[through.Length - 1];
				panel.RaiseEvent("MouseUp", new MouseButtonEventArgs(new CPF.Drawing.Point(to.X, to.Y), MouseButtonState.Released));
			}

			public void Dispose()
			{
				this.Window.Close();
				this.Manager.Dispose();
				if (System.IO.Directory.Exists(this.folder))
				{
					System.IO.Directory.Delete(this.folder, true);
				}
			}
		}

		// Types the text into the text tool's input dialog once it shows (the CPF stand-in keeps its shown windows in a
		// private list), and leaves the editor, which accepts it.
		private static System.Threading.Tasks.Task Type(string text)
		{
			return System.Threading.Tasks.Task.Run(() =>
			{
				System.Reflection.FieldInfo shown = typeof(Window).GetField("shownWindows", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
				TextInputDialogs.TextInputDialog dialog = null;
				Assert.True(SpinWait.SpinUntil(() => (dialog = ((List<Window>)shown.GetValue(null)).ToArray().OfType<TextInputDialogs.TextInputDialog>().FirstOrDefault()) != null, 5000), "no text dialog");
				CPF.Threading.Dispatcher.MainThread.Invoke(() =>
				{
					TextBox editor = dialog.FindPresenterByName<TextBox>("TbFkEdit");
					editor.Text = text;
					editor.RaiseEvent("MouseLeave", new MouseEventArgs(new CPF.Drawing.Point(-10, -10)));
				});
			});
		}

		[Fact]
		public void ALineARectangleAnEllipseAndATextDrawnByTheModeratorArriveInTheMembersCanvas()
		{
			using (LoopbackEngine server = LoopbackEngine.Conference())
			using (new ProductToken())
			using (Board ann = new Board(server, "ann"))
			using (Board bob = new Board(server, "bob"))
			{
				ann.Connector.SetLineColor(Color.Red);
				ann.Connector.SetLineWidth(3);
				ann.Connector.SetFilledColor(Color.Blue);
				ann.Connector.SetTextFormat(new TextFont("DejaVu Sans", 14, Color.Green));
				ann.Connector.SetCurrentViewType(ViewType.Line);
				ann.Drag(new Point(10, 10), new Point(60, 40));
				ann.Connector.SetCurrentViewType(ViewType.Rectangle);
				ann.Drag(new Point(160, 150), new Point(100, 100));
				ann.Connector.SetCurrentViewType(ViewType.Ellipse);
				ann.Drag(new Point(200, 20), new Point(260, 60));
				ann.Connector.SetCurrentViewType(ViewType.Text);
				System.Threading.Tasks.Task typing = Type("hello");
				ann.Drag(new Point(400, 400), new Point(410, 405));
				typing.Wait();
				// Each shape hands the canvas back to the pointer tool: a further drag draws nothing.
				ann.Drag(new Point(500, 500), new Point(560, 560));
				Assert.Equal(4, ann.Views.Count);

				ClientAppTests.Eventually(() => bob.Views.Count == 4, "not all shapes reached bob");
				LineView line = Assert.IsType<LineView>(bob.Views[0]);
				Assert.Equal(Tuple.Create(new Point(10, 10), new Point(60, 40), Color.Red.ToArgb(), 3f), Tuple.Create(line.Start, line.End, line.LineColor.ToArgb(), line.LineWidth));
				RectangleView rectangle = Assert.IsType<RectangleView>(bob.Views[1]);
				Assert.Equal(Tuple.Create(new Rectangle(100, 100, 60, 50), Color.Red.ToArgb(), Color.Blue.ToArgb()), Tuple.Create(rectangle.Rectangle, rectangle.LineColor.ToArgb(), rectangle.FilledColor.ToArgb()));
				EllipseView ellipse = Assert.IsType<EllipseView>(bob.Views[2]);
				Assert.Equal(Tuple.Create(new Rectangle(200, 20, 60, 40), Color.Red.ToArgb()), Tuple.Create(ellipse.Rectangle, ellipse.LineColor.ToArgb()));
				TextView text = Assert.IsType<TextView>(bob.Views[3]);
				Assert.Equal(Tuple.Create("hello", new Point(400, 400), Color.Green.ToArgb()), Tuple.Create(text.Content, text.Rectangle.Location, text.TextFont.Color.ToArgb()));
			}
		}

		[Fact]
		public void MovingResizingRotatingDeletingAndUndoingReachTheOtherSide()
		{
			using (LoopbackEngine server = LoopbackEngine.Conference())
			using (new ProductToken())
			using (Board ann = new Board(server, "ann"))
			using (Board bob = new Board(server, "bob"))
			{
				ann.Connector.SetCurrentViewType(ViewType.Rectangle);
				ann.Drag(new Point(100, 100), new Point(160, 140));
				ann.Connector.SetCurrentViewType(ViewType.Rectangle);
				ann.Drag(new Point(300, 300), new Point(340, 320));
				ann.Connector.SetCurrentViewType(ViewType.Line);
				ann.Drag(new Point(10, 10), new Point(60, 40));
				ClientAppTests.Eventually(() => bob.Views.Count == 3, "the shapes did not reach bob");
				Func<int, Rectangle> at = i => ((RectangleView)bob.Views[i]).Rectangle;

				// The pointer moves the first rectangle by (30, 20), then drags its lower right corner.
				ann.Connector.SetCurrentViewType(ViewType.Operation);
				ann.Drag(new Point(120, 120), new Point(150, 140));
				ClientAppTests.Eventually(() => at(0) == new Rectangle(130, 120, 60, 40), "the move did not reach bob");
				ann.Drag(new Point(190, 160), new Point(210, 200));
				ClientAppTests.Eventually(() => at(0) == new Rectangle(130, 120, 80, 80), "the resize did not reach bob");

				// The second, selected, turns a quarter round its centre (as the toolbar's rotate entries turn it) and
				// is deleted with the Delete key; then the moderator's last shape, the line, is undone (taken away by the
				// page's LastViewID, as the web plug-in's undo takes it).
				ann.Drag(new Point(310, 310), new Point(310, 310));
				ann.Canvas.RotateFirstSelectedView(RotateAngle.R90);
				ClientAppTests.Eventually(() => at(1) == new Rectangle(310, 290, 20, 40), "the rotation did not reach bob");
				ann.Connector.PageCanvas.DataView.RaiseEvent("KeyDown", new KeyEventArgs(Keys.Delete));
				ClientAppTests.Eventually(() => bob.Views.Count == 2, "the deletion did not reach bob");
				ann.Canvas.RemoveView(ann.Canvas.CurrentPage.LastViewID);
				ClientAppTests.Eventually(() => bob.Views.Count == 1, "the undo did not reach bob");
				Assert.Equal(new Rectangle(130, 120, 80, 80), at(0));
			}
		}

		[Fact]
		public void AShapeThatWasCopiedAndPastedStillSendsItsOwnChanges()
		{
			using (LoopbackEngine server = LoopbackEngine.Conference())
			using (new ProductToken())
			using (Board ann = new Board(server, "ann"))
			using (Board bob = new Board(server, "bob"))
			{
				ann.Connector.SetCurrentViewType(ViewType.Rectangle);
				ann.Drag(new Point(100, 100), new Point(160, 140));
				ann.Connector.SetCurrentViewType(ViewType.Operation);
				ann.Drag(new Point(105, 105), new Point(105, 105));
				ann.Canvas.CopySelectedViews();
				ann.Canvas.PasteCopyViews();
				ClientAppTests.Eventually(() => bob.Views.Count == 2, "the pasted copy did not reach bob");

				// The copy lies 15 down and right, so this point picks the original alone.
				ann.Drag(new Point(105, 105), new Point(105, 105));
				ann.Connector.SetLineColor(Color.Red);
				ClientAppTests.Eventually(() => ((RectangleView)bob.Views[0]).LineColor.ToArgb() == Color.Red.ToArgb(), "the original's new colour did not reach bob");
			}
		}

		private static void Click(CPF.UIElement element, string command)
		{
			element.RaiseEvent(command, EventArgs.Empty);
		}

		[Fact]
		public void APageTheModeratorAddsIsSwitchedToAndBackOnTheMembersSide()
		{
			using (LoopbackEngine server = LoopbackEngine.Conference())
			using (new ProductToken())
			using (Board ann = new Board(server, "ann"))
			using (Board bob = new Board(server, "bob"))
			{
				ann.Connector.SetCurrentViewType(ViewType.Line);
				ann.Drag(new Point(10, 10), new Point(60, 40));

				// The blank canvas menu's new-page entry (its click a hidden-string command name) appends a page and shows it.
				Click((CPF.UIElement)ann.Connector.PageCanvas.BlankContextMenu().Items[4], Resources.ResourceStringDecoder.DecodeResourceString(360));
				Func<Board, string> shown = board => board.Pages.FindPresenterByName<TextBlock>("lblCurrentPage").Text;
				ClientAppTests.Eventually(() => bob.Connector.GetPageCount() == 2 && shown(bob) == "2", "bob is not on the new page");
				Assert.Empty(bob.Views);
				// The curve tool stays chosen after a stroke: two strokes, two curves.
				ann.Connector.SetCurrentViewType(ViewType.Curve);
				ann.Drag(new Point(10, 10), new Point(20, 15), new Point(30, 25), new Point(40, 30));
				ann.Drag(new Point(50, 50), new Point(60, 55), new Point(70, 65));
				ClientAppTests.Eventually(() => bob.Views.Count == 2 && ((CurveView)bob.Views[0]).Points[3] == new Point(40, 30), "the curves did not reach bob's new page");

				Click(ann.Pages.FindPresenterByName<Button>("btnPreviousPage"), "Click");
				ClientAppTests.Eventually(() => shown(bob) == "1" && bob.Views.Count == 1 && bob.Views[0] is LineView, "bob is not back on the first page");
			}
		}

		[Fact]
		public void AMemberWhoMayOnlyWatchCannotDrawMoveOrDelete()
		{
			using (LoopbackEngine server = LoopbackEngine.Conference())
			using (new ProductToken())
			using (Board ann = new Board(server, "ann"))
			using (Board bob = new Board(server, "bob"))
			{
				ann.Connector.SetCurrentViewType(ViewType.Rectangle);
				ann.Drag(new Point(100, 100), new Point(160, 140));
				ClientAppTests.Eventually(() => bob.Views.Count == 1, "the rectangle did not reach bob");

				bob.Connector.WatchingOnly = true;
				bob.Connector.SetCurrentViewType(ViewType.Line);
				bob.Drag(new Point(10, 10), new Point(60, 40));
				bob.Connector.SetCurrentViewType(ViewType.Operation);
				bob.Drag(new Point(120, 120), new Point(150, 140));
				bob.Connector.PageCanvas.DataView.RaiseEvent("KeyDown", new KeyEventArgs(Keys.Delete));
				Assert.Equal(new Rectangle(100, 100, 60, 40), ((RectangleView)Assert.Single(bob.Views)).Rectangle);

				// Allowed again, he draws, and his line reaches the moderator, whose rectangle stayed where it was.
				bob.Connector.WatchingOnly = false;
				bob.Connector.SetCurrentViewType(ViewType.Line);
				bob.Drag(new Point(10, 10), new Point(60, 40));
				ClientAppTests.Eventually(() => ann.Views.Count == 2, "bob's line did not reach ann");
				Assert.Equal(new Rectangle(100, 100, 60, 40), ((RectangleView)ann.Views[0]).Rectangle);
			}
		}

		// The member's copy of the file does not come: the server builds the path of a download from a hidden-string
		// format (#21016, CoursewareTransferHandler.HandleInformation), so it answers that the file does not exist.
		[Fact]
		public void AnUploadedCoursewareIsListedForTheMemberAndOpensAsThePagesOfTheBoard()
		{
			string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "lesson-" + Guid.NewGuid().ToString("N") + ".png");
			using (SkiaSharp.SKBitmap image = new SkiaSharp.SKBitmap(200, 100))
			using (System.IO.FileStream stream = System.IO.File.Create(file))
			{
				image.Encode(stream, SkiaSharp.SKEncodedImageFormat.Png, 100);
			}
			using (LoopbackEngine server = LoopbackEngine.Conference())
			using (new ProductToken())
			using (Board ann = new Board(server, "ann"))
			using (Board bob = new Board(server, "bob"))
			{
				string name = System.IO.Path.GetFileName(file);
				ann.Connector.SetCurrentViewType(ViewType.Line);
				ann.Drag(new Point(10, 10), new Point(60, 40));
				ann.Connector.UploadCourseware(file);
				ClientAppTests.Eventually(() => (bob.Connector.GetCoursewares() ?? new List<SOLTADEX.Contracts.CoursewareItem>()).Any(c => c.FileName == name), "the courseware is not listed for bob");

				// Opened, the courseware's one image is the background of the board's one (new, blank) page.
				ann.Connector.OpenCourseware(name);
				ClientAppTests.Eventually(() => ann.Canvas.CurrentPage.BackImage?.Size == new Size(200, 100), "the courseware's page did not open");
				Assert.Equal(Tuple.Create(1, 0), Tuple.Create(ann.Connector.GetPageCount(), ann.Views.Count));
				ClientAppTests.Eventually(() => bob.Connector.CoursewareUsed && !bob.Courseware.IsProcessing() && bob.Connector.GetPageCount() == 1 && bob.Views.Count == 0, "bob's board did not follow");
			}
			System.IO.File.Delete(file);
		}

		// A courseware opened from an address is stored under the address's file name; redownloading it fetches it from
		// the address again (the panel's refresh item calls the controller's RedownloadCurrentCourseware).
		[Fact]
		public void ACoursewareOpenedFromAnAddressIsFetchedFromItAgainWhenRedownloaded()
		{
			byte[] png;
			using (SkiaSharp.SKBitmap image = new SkiaSharp.SKBitmap(200, 100))
			using (SkiaSharp.SKData data = image.Encode(SkiaSharp.SKEncodedImageFormat.Png, 100))
			{
				png = data.ToArray();
			}
			System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			probe.Start();
			string address = "http://127.0.0.1:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			int requests = 0;
			using (System.Net.HttpListener http = new System.Net.HttpListener())
			using (LoopbackEngine server = LoopbackEngine.Conference())
			using (new ProductToken())
			using (Board ann = new Board(server, "ann"))
			{
				http.Prefixes.Add(address);
				http.Start();
				System.Threading.Tasks.Task.Run(() =>
				{
					// Ends when the listener is closed.
					try
					{
						while (true)
						{
							System.Net.HttpListenerContext context = http.GetContext();
							Interlocked.Increment(ref requests);
							context.Response.ContentLength64 = png.Length;
							context.Response.OutputStream.Write(png, 0, png.Length);
							context.Response.Close();
						}
					}
					catch (Exception)
					{
					}
				});
				ann.Connector.OpenCoursewareFromUrl(address + "lesson.png");
				ClientAppTests.Eventually(() => ann.Canvas.CurrentPage.BackImage?.Size == new Size(200, 100), "the courseware did not open from its address");

				SOLTADEX.Passive.WhiteBoard.CoursewareController controller = (SOLTADEX.Passive.WhiteBoard.CoursewareController)typeof(Courseware.CoursewarePanel).GetField("coursewareController", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(ann.Courseware);
				controller.RedownloadCurrentCourseware();
				ClientAppTests.Eventually(() => Volatile.Read(ref requests) == 2, "the courseware was not fetched from its address again");
				ClientAppTests.Eventually(() => ann.Canvas.CurrentPage.BackImage?.Size == new Size(200, 100), "the courseware did not open again");
			}
		}

		// The transfer status turns red on a failure and takes its usual colour back when the next transfer starts.
		[Fact]
		public void AfterAFailedTransferTheNextTransferIsNoLongerShownInRed()
		{
			using (LoopbackEngine server = LoopbackEngine.Conference())
			using (new ProductToken())
			using (Board ann = new Board(server, "ann"))
			{
				App.CoursewareTransfer.Views.CoursewareTransferView view = ann.Courseware.FindPresenterByName<App.CoursewareTransfer.Views.CoursewareTransferView>("ConvertImageOptionPanel");
				TextBlock status = view.FindPresenterByName<TextBlock>("tBlock");
				CPF.ViewFill usual = status.Foreground;
				CPF.Threading.Dispatcher.MainThread.Invoke(() =>
				{
					view.ApplyTransferError("lesson.png", "failed");
					view.ApplyDownloadState("downloading", true);
				});
				Assert.Equal("downloading", status.Text);
				Assert.Same(usual, status.Foreground);
			}
		}

		// Each member's program has its manager as the factory's singleton, which 008's whiteboard connects
		// through; in this one process the singleton is set to the member whose window acts.
		private static void ActAs(IMultimediaManager manager)
		{
			typeof(MultimediaManagerFactory).GetField("singleton", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, manager);
		}

		[Fact]
		public void TheModeratorsWhiteboardSwitchOpensAndClosesTheWhiteboardInTheOtherMembersWindow()
		{
			using (ClientAppTests.Clients clients = new ClientAppTests.Clients())
			{
				GALREDEX.ClientLinux.MultiVideoChatContainer ann = ClientAppTests.Video(clients.LogIn("aa01"));
				GALREDEX.ClientLinux.MultiVideoChatContainer bob = ClientAppTests.Video(clients.LogIn("bob"));
				ClientAppTests.Eventually(() => bob.FindPresenterByName<Label>("skinLabel_userID").Text == "aa01", "no room settings");
				Border button = bob.FindPresenterByName<Border>("whiteBoardBtn");
				WhiteBoardConnector board = bob.FindPresenterByName<Grid>("GridWhiteBoard").Children.OfType<WhiteBoardConnector>().Single();

				// The moderator's switch (shown to him alone) sends customised type 2, true: bob's window connects
				// to the room's whiteboard and offers its button.
				CPF.Threading.Dispatcher.MainThread.Invoke(() =>
				{
					ActAs(clients.Managers["aa01"]);
					ClientAppTests.Click(ann.FindPresenterByName<Picture>("skinCheckBox_whilebord"));
					ActAs(clients.Managers["bob"]);
				});
				ClientAppTests.Eventually(() => button.Visibility == CPF.Visibility.Visible && board.Connected, "the whiteboard did not open in bob's window");

				// Switched off (false): bob's window disconnects and hides the button.
				CPF.Threading.Dispatcher.MainThread.Invoke(() => ClientAppTests.Click(ann.FindPresenterByName<Picture>("skinCheckBox_whilebord")));
				ClientAppTests.Eventually(() => button.Visibility == CPF.Visibility.Collapsed && !board.Connected, "the whiteboard did not close in bob's window");
			}
		}
	}
}
