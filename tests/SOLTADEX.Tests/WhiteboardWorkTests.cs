using System;
using System.Drawing;
using System.IO;
using ESBasic;
using PropertySerialization;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Contracts;
using SOLTADEX.Paint;
using Xunit;

namespace SOLTADEX.Tests
{
	// The server keeps each room's whiteboard work from the room's broadcasts (PaintSessionHandler over
	// WorkManager, as MultimediaServer2 joins them) and hands it to a member who asks for it.
	public class WhiteboardWorkTests
	{
		private sealed class Broadcasts : Broadcasting2.Broadcaster
		{
			public event CbGeneric<string, string, int, byte[]> BroadcastReceived;
			public bool GroupNotifyEnabled { get; set; }
			public bool UseGroupNotifyThread { get; set; }
			public void Broadcast(string groupID, int broadcastType, byte[] data, ActionTypeOnChannelIsBusy action) { }
			public void Raise(string sourceUserID, string groupID, int broadcastType, byte[] data) { this.BroadcastReceived(sourceUserID, groupID, broadcastType, data); }
		}

		private sealed class Sent : Messaging6.IInformationService
		{
			public string UserID;
			public int InformationType;
			public byte[] Blob;
			public void Send(string userID, int informationType, byte[] info) { }
			public bool Send(string userID, int informationType, byte[] info, bool post, ActionTypeOnChannelIsBusy action) { return true; }
			public bool SendInformation(string userID, int informationType, byte[] info, string tag, string sourceID, int maxPending, bool discardable) { return true; }
			public byte[] RequestWithResponse(string userID, int informationType, byte[] info) { return null; }
			public void SendBlob(string userID, int informationType, byte[] blob, int fragmentSize) { this.UserID = userID; this.InformationType = informationType; this.Blob = blob; }
			public void AddRelayHandler(CbGeneric<Messaging8.Envelope> handler) { }
		}

		[Fact]
		public void RoomBroadcastsBuildTheWorkThatAMemberIsGiven()
		{
			SOLTADEXInfoTypes infoTypes = new SOLTADEXInfoTypes();
			WBBroadcastTypes types = new WBBroadcastTypes();
			Broadcasts broadcasts = new Broadcasts();
			Sent sent = new Sent();
			global::CoursewareTransfer.Client.CoursewareTransferHandler courseware = new global::CoursewareTransfer.Client.CoursewareTransferHandler();
			courseware.LocalDirectory = Path.Combine(Path.GetTempPath(), "wb-" + Guid.NewGuid().ToString("N"));
			PaintCache.WorkManager works = new PaintCache.WorkManager(new Size(800, 600), infoTypes, broadcasts, types, courseware);
			PaintRelay.PaintSessionHandler handler = new PaintRelay.PaintSessionHandler();
			handler.Init(infoTypes.GetWhiteboardWork, types, works, broadcasts, sent);
			try
			{
				broadcasts.Raise("u1", "room1", types.AddPage, Serializer.GetInstance().Serialize<AddPageContract>(new AddPageContract { Page = new Page(7, null) }));
				LineView line = new LineView(new Point(1, 2), new Point(30, 40)) { ID = "u1-1" };
				broadcasts.Raise("u1", "room1", types.AddView, Serializer.GetInstance().Serialize<AddViewContract>(new AddViewContract { PageID = 7, View = line }));
				broadcasts.Raise("u1", "room1", types.CurrentPageIndexChanged, Serializer.GetInstance().Serialize<CurrentPageIndexChangedContract>(new CurrentPageIndexChangedContract { PageIndex = 1 }));

				Assert.Equal(2, works.GetWork("room1").PageCount);
				Assert.Equal(1, works.GetWork("room2").PageCount);

				handler.HandleInformation("u2", infoTypes.GetWhiteboardWork, Serializer.GetInstance().Serialize<RequestWorkContract>(new RequestWorkContract { GroupID = "room1" }));
				Assert.Equal("u2", sent.UserID);
				Assert.Equal(infoTypes.GetWhiteboardWork, sent.InformationType);
				ResponseWorkContract response = Serializer.GetInstance().Deserialize<ResponseWorkContract>(sent.Blob, 0);
				Assert.Equal("room1", response.GroupID);
				Assert.Equal(2, response.Work.PageCount);
				Assert.Equal(1, response.Work.CurrentPageIndex);
				LineView received = Assert.IsType<LineView>(response.Work.Pages[1].ViewList[0]);
				Assert.Equal(line.ID, received.ID);
				Assert.Equal(new Point(30, 40), received.End);
			}
			finally
			{
				Directory.Delete(courseware.LocalDirectory, true);
			}
		}
	}

	// The moderator's canvas as the toolbar drives it: a tool is chosen (SetCurrentViewType), a drag on the
	// panel draws the shape on the current page, the pointer tool selects, moves and resizes it, and the
	// canvas rotates, deletes and switches pages.
	public class WhiteboardCanvasTests
	{
		private sealed class Panel : IPaintPanel
		{
			public event CbGeneric<bool, Point> MouseDown;
			public event CbGeneric<bool, Point> MouseUp;
			public event CbGeneric<Point> MouseMove;
			public event CbGeneric<int, bool> PreviewKeyDown;
			public event CbGeneric<int> KeyDown;
			public event CbGeneric<int> KeyUp;
			public event CbGeneric<int> MouseWheel;
			public event CbGeneric Scroll;
			public event CbGeneric SizeChanged;
			public event CbGeneric<Point, bool> MouseMove2;
			public event CbGeneric<Passive.ISysRender> Paint;
			public Point AutoScrollPosition { get; set; }
			public Size Size { get; set; }
			public bool AutoScroll { get; set; }
			public Size AutoScrollMinSize { get; set; }
			public object ParentWindow { get { return null; } }
			public SoltadexMatrix Matrix { get; set; }
			public Rectangle Bounds { get { return new Rectangle(0, 0, 800, 600); } }
			public int Width { get { return 800; } }
			public int Height { get { return 600; } }
			public bool IsDisposed { get { return false; } }
			public Color BackColor { get; set; }
			public string TypedText = "hello";
			public void ActionOnUI(CbGeneric action) { action(); }
			public Point PointToScreen(Point p) { return p; }
			public Point PointToClient(Point p) { return p; }
			public Point GetCursorPosition() { return Point.Empty; }
			public void SetCursor(Passive.SoltadexCursor cursor) { }
			public bool IsCtrlDown() { return false; }
			public void Refresh() { }
			public bool Focus() { return true; }
			public void ShowMessageBox(string msg) { }
			public ITextEditForm CreateTextEditForm(string content, TextFont font) { return new TextForm { InputString = this.TypedText }; }

			public void Drag(Point from, Point to)
			{
				this.MouseDown(true, from);
				this.MouseMove2(to, true);
				this.MouseUp(true, to);
			}

			public void Stroke(Point from, params Point[] through)
			{
				this.MouseDown(true, from);
				foreach (Point p in through)
				{
					this.MouseMove2(p, true);
				}
				this.MouseUp(true, through[through.Length - 1]);
			}

			public void Key(int keyValue) { this.PreviewKeyDown(keyValue, false); }
		}

		private sealed class TextForm : ITextEditForm
		{
			public event CbGeneric<string> InputStringGot;
			public Point Location { get; set; }
			public Size Size { get; set; }
			public string InputString { get; set; }
			public bool ShowDialog() { return true; }
		}

		// A canvas on the first page of a new work, as the whiteboard opens.
		private static ViewCanvas OnFirstPage(Panel panel, Work work)
		{
			ViewCanvas canvas = new ViewCanvas(panel);
			work.NewPage();
			work.SetCurrentPage(0);
			canvas.SetPage(work.CurrentPage);
			return canvas;
		}

		[Fact]
		public void ToolsDrawLineRectangleEllipseAndTextWithTheChosenStyle()
		{
			Panel panel = new Panel();
			Work work = new Work();
			ViewCanvas canvas = OnFirstPage(panel, work);
			canvas.SetLineColor(Color.Red);
			canvas.SetLineWidth(3);
			canvas.SetFilledColor(Color.Blue);

			canvas.SetCurrentViewType(ViewType.Line);
			panel.Drag(new Point(10, 10), new Point(60, 40));
			canvas.SetCurrentViewType(ViewType.Rectangle);
			panel.Drag(new Point(160, 150), new Point(100, 100));
			canvas.SetCurrentViewType(ViewType.Rectangle);
			panel.Drag(new Point(300, 300), new Point(305, 330));
			canvas.SetCurrentViewType(ViewType.Ellipse);
			panel.Drag(new Point(200, 20), new Point(260, 60));
			canvas.SetCurrentViewType(ViewType.Text);
			panel.Drag(new Point(400, 400), new Point(410, 405));

			System.Collections.Generic.List<IView> views = work.CurrentPage.GetAllViews();
			Assert.Equal(4, views.Count);
			LineView line = Assert.IsType<LineView>(views[0]);
			Assert.Equal(new Point(10, 10), line.Start);
			Assert.Equal(new Point(60, 40), line.End);
			Assert.Equal(Color.Red, line.LineColor);
			Assert.Equal(3f, line.LineWidth);
			RectangleView rectangle = Assert.IsType<RectangleView>(views[1]);
			Assert.Equal(new Rectangle(100, 100, 60, 50), rectangle.Rectangle);
			Assert.Equal(Color.Blue, rectangle.FilledColor);
			Assert.Equal(Color.Red, rectangle.LineColor);
			EllipseView ellipse = Assert.IsType<EllipseView>(views[2]);
			Assert.Equal(new Rectangle(200, 20, 60, 40), ellipse.Rectangle);
			TextView text = Assert.IsType<TextView>(views[3]);
			Assert.Equal("hello", text.Content);
			Assert.Equal(new Rectangle(400, 400, 80, 20), text.Rectangle);

			// Each shape hands the canvas back to the pointer tool: a further drag selects, draws nothing.
			panel.Drag(new Point(500, 500), new Point(560, 560));
			Assert.Equal(4, work.CurrentPage.GetAllViews().Count);
			canvas.WorkSpaceDevice.Dispose();
		}

		[Fact]
		public void PointerMovesAndResizesAndTheCanvasRotatesAndDeletes()
		{
			Panel panel = new Panel();
			Work work = new Work();
			ViewCanvas canvas = OnFirstPage(panel, work);
			canvas.SetCurrentViewType(ViewType.Rectangle);
			panel.Drag(new Point(100, 100), new Point(160, 140));
			RectangleView rectangle = Assert.IsType<RectangleView>(work.CurrentPage.GetAllViews()[0]);

			canvas.SetCurrentViewType(ViewType.Operation);
			panel.Drag(new Point(120, 120), new Point(150, 140));
			Assert.True(rectangle.Selected);
			Assert.Equal(new Rectangle(130, 120, 60, 40), rectangle.Rectangle);

			panel.Drag(new Point(190, 160), new Point(210, 200));
			Assert.Equal(new Rectangle(130, 120, 80, 80), rectangle.Rectangle);

			canvas.SetCurrentViewType(ViewType.Rectangle);
			panel.Drag(new Point(300, 300), new Point(340, 320));
			canvas.SetCurrentViewType(ViewType.Operation);
			panel.Drag(new Point(310, 310), new Point(310, 310));
			canvas.RotateFirstSelectedView(RotateAngle.R90);
			RectangleView second = Assert.IsType<RectangleView>(work.CurrentPage.GetAllViews()[1]);
			Assert.Equal(new Rectangle(310, 290, 20, 40), second.Rectangle);

			panel.Key(46);
			Assert.Same(rectangle, Assert.Single(work.CurrentPage.GetAllViews()));
			canvas.WorkSpaceDevice.Dispose();
		}

		[Fact]
		public void ANewPageIsDrawnOnOnceSwitchedTo()
		{
			Panel panel = new Panel();
			Work work = new Work();
			ViewCanvas canvas = OnFirstPage(panel, work);
			Page first = work.CurrentPage;
			Page added = work.NewPage();
			work.SetCurrentPage(1);
			canvas.SetPage(work.CurrentPage);
			Assert.Same(added, canvas.CurrentPage);

			// The curve tool stays chosen after a stroke, so two strokes make two curves on the new page.
			canvas.SetCurrentViewType(ViewType.Curve);
			panel.Stroke(new Point(10, 10), new Point(20, 15), new Point(30, 25), new Point(40, 30));
			panel.Stroke(new Point(50, 50), new Point(60, 55), new Point(70, 65));
			Assert.Equal(2, added.GetAllViews().Count);
			CurveView curve = Assert.IsType<CurveView>(added.GetAllViews()[0]);
			Assert.Equal(new Point(40, 30), curve.Points[3]);
			Assert.Empty(first.GetAllViews());

			work.SetCurrentPage(0);
			canvas.SetPage(work.CurrentPage);
			canvas.SetCurrentViewType(ViewType.Line);
			panel.Drag(new Point(10, 10), new Point(60, 40));
			Assert.IsType<LineView>(Assert.Single(first.GetAllViews()));
			Assert.Equal(2, added.GetAllViews().Count);
			canvas.WorkSpaceDevice.Dispose();
		}
	}
}
