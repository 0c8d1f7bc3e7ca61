using System;
using System.Collections.Generic;
using System.Drawing;
using ESBasic;
using ESPlus.Application.FileTransfering;
using ESPlus.FileTransceiver;
using SkiaSharp;
using SOLTADEX.Communication.Plus.FileTransceiver;
using Telrorix.ChatRendering;
using Xunit;

namespace SOLTADEX.Tests
{
	// The text chat (emotion codes, measuring and wrapping, bubble layout, the chat list) rests on 007;
	// the courseware page buttons and the remote-control keys on 005.
	public class ChatAndWhiteboardTests
	{
		private const string FontDir = "/usr/share/fonts/truetype/dejavu";
		private const string MonoFont = "DejaVuSansMono";

		private sealed class ChatControl : IChatControl
		{
			public int TotalHeight = -1;
			public System.Drawing.Size RenderSize { get { return new System.Drawing.Size(400, 300); } }
			public event Action<bool> VisiableChanged;
			public event Action<System.Drawing.Point> WhenMouseMove;
			public event Action<System.Drawing.Point> WhenMouseLeave;
			public event Action<bool, System.Drawing.Point> WhenMouseDown;
			public event Action<bool, System.Drawing.Point> WhenMouseUp;
			public event Action<System.Drawing.Size> RenderSurfaceSizeChanged;
			public event Action<int> RenderSurfaceYScrollChanged;
			public void InvalidateSurface() { }
			public void SetRenderTotalHeight(int totalHeight) { this.TotalHeight = totalHeight; }
		}

		private sealed class DataProvider : IRenderDataProvider
		{
			public string GetSpeakerDisplayName(string speakerID) { return speakerID; }
			public string GetUserName(string userID) { return userID; }
			public object GetUserHeadImage(string userID) { return null; }
			public object GetImageOfFileType(string fileExtendName) { return null; }
			public object GetImageOfSendFailed() { return null; }
			public object GetImageOfVideoCall() { return null; }
			public object GetImageOfAudioCall() { return null; }
			public string GetFilePathToSave(string fileName) { return fileName; }
			public Dictionary<int, object> GetEmotions() { return new Dictionary<int, object>(); }
		}

		private sealed class FileController : IFileController4Render, IFileTransferingEvents
		{
			public event CbGeneric<ITransferingProject> FileRequestSent;
			public event CbFileRequestReceived FileRequestReceived;
			public event CbGeneric<ITransferingProject> FileTransStarted;
			public event CbFileSendedProgress FileTransProgress;
			public event CbGeneric<ITransferingProject, FileTransDisrupttedType, string> FileTransDisruptted;
			public event CbGeneric<ITransferingProject> FileTransCompleted;
			public event CbGeneric<ITransferingProject> FileResumedTransStarted;
			public IFileTransferingEvents FileTransferingEvents { get { return this; } }
			public ITransferingProject GetProject(string projectID) { return null; }
			public void BeginReceiveFile(string projectID, string savePath) { }
			public void RejectFile(string projectID) { }
			public void CancelTransfering(string projectID) { }
			public void Request(string projectID, string senderID)
			{
				this.FileRequestReceived(projectID, senderID, default(ESFramework.ClientType), "/tmp/a.txt", 10, null, null);
			}
		}

		private static global::ChatRendering.ChatRenderer Render()
		{
			var render = new global::ChatRendering.ChatRenderer(new Dictionary<int, object> { { 1, new CPF.Drawing.Bitmap(18, 18) } });
			render.SetDrawingContext(CPF.Drawing.DrawingContext.FromBitmap(new CPF.Drawing.Bitmap(1, 1)));
			return render;
		}

		// The width of one character and the row height of the monospaced font at this size.
		private static (float width, float spacing) Mono(float size)
		{
			RenderSettings.TtfResourceDirPath = FontDir;
			RenderSettings.TextFontName = MonoFont;
			using (SKTypeface typeface = SKTypeface.FromFile(FontDir + "/" + MonoFont + ".ttf"))
			using (SKPaint paint = new SKPaint { Typeface = typeface, TextSize = size })
			{
				return (paint.MeasureText("a"), paint.FontSpacing);
			}
		}

		[Fact]
		public void EmotionCodesBecomePlaceholdersAndComeBack()
		{
			Dictionary<uint, uint> map;
			string text = ChatRenderFactory.ParseEmotionRichText("a[012]b[003]", out map);
			Assert.Equal("a@b@", text);
			Assert.Equal(2, map.Count);
			Assert.Equal(12u, map[1]);
			Assert.Equal(3u, map[3]);
			Assert.Equal("a[012]b[003]", ChatRenderFactory.ConstructEmotionRichText(text, map));

			// Only three digits between brackets make a code.
			Assert.Equal("x[12]y[abc]", ChatRenderFactory.ParseEmotionRichText("x[12]y[abc]", out map));
			Assert.Empty(map);
		}

		[Fact]
		public void LongTextWrapsAtTheWidthAndTheLastCharacterIsFound()
		{
			var (w, spacing) = Mono(20);
			Assert.True(w > 2);
			var font = new CPF.Drawing.Font(MonoFont, 20);
			string text = new string('a', 12);

			// Five characters fit a row: rows of 5, 5 and 2; the box is that of the last character.
			CPF.Drawing.Rect last = global::TextMeasurement.TextMeasurer.MeasureTextBounds(text, font, 5.5f * w);
			Assert.Equal(w, last.X, 2);
			Assert.Equal(2 * spacing, last.Y, 2);
			Assert.Equal(w, last.Width, 2);

			// On a wide row everything stays on the first line.
			last = global::TextMeasurement.TextMeasurer.MeasureTextBounds(text, font, 100 * w);
			Assert.Equal(11 * w, last.X, 1);
			Assert.Equal(0, last.Y, 2);

			// A character wider than the row still takes a row of its own.
			last = global::TextMeasurement.TextMeasurer.MeasureTextBounds("aaa", font, w / 2);
			Assert.Equal(0, last.X, 2);
			Assert.Equal(2 * spacing, last.Y, 2);

			// Character 7 is the third of the second row.
			CPF.Drawing.Rect seventh = global::TextMeasurement.TextMeasurer.MeasureWrappedText(text, font, 5.5f * w, 7);
			Assert.Equal(2 * w, seventh.X, 2);
			Assert.Equal(1 + spacing, seventh.Y, 2);
		}

		[Fact]
		public void OwnBubblesSitRightBesideTheAvatarOthersLeft()
		{
			Mono(15);
			var render = Render();
			// 400 wide: 272 for the body (400 - 20 - 20 - 2 * 32 - 2 * 12); own avatar at 348.
			var mine = new global::EmotionChatItems.EmotionChatItem(render, null, 400, "m1", "me", true, false, "hello", null);
			mine.Initialize();
			Assert.True(mine.MessageMainBodyContains(0, new System.Drawing.Point(335, 5)));
			Assert.False(mine.MessageMainBodyContains(0, new System.Drawing.Point(337, 5)));
			Assert.True(mine.HeadImageContains(0, new System.Drawing.Point(349, 5)));

			var theirs = new global::EmotionChatItems.EmotionChatItem(render, null, 400, "m2", "friend", false, false, "hello", null);
			theirs.Initialize();
			Assert.True(theirs.MessageMainBodyContains(0, new System.Drawing.Point(65, 5)));
			Assert.False(theirs.MessageMainBodyContains(0, new System.Drawing.Point(63, 5)));
			Assert.True(theirs.HeadImageContains(0, new System.Drawing.Point(21, 5)));
			// Hit tests take the item's top on the surface into account.
			Assert.True(theirs.MessageMainBodyContains(100, new System.Drawing.Point(65, 105)));
			Assert.True(theirs.RenderHeight > 16);
		}

		[Fact]
		public void ChatListGrowsWithItemsAndShowsOnlyTheFriendsFiles()
		{
			Mono(15);
			var control = new ChatControl();
			var chat = ChatRenderFactory.CreateChatRender(Render(), new DataProvider(), control, "me", "friend", false);
			try
			{
				var files = new FileController();
				chat.RegisterFileController(files, null, null);

				chat.AddChatItemText("m1", "me", "hi [001] there");
				int afterText = control.TotalHeight;
				Assert.True(afterText > 0);
				chat.AddChatItemSystemMessage("joined");
				Assert.True(control.TotalHeight > afterText);

				// A picture is shown at most 180 wide, keeping its ratio: 360x180 takes 90, plus the 10 between items.
				int beforeImage = control.TotalHeight;
				chat.AddChatItemImage("m3", "friend", null, new System.Drawing.Size(360, 180));
				Assert.Equal(beforeImage + 90 + 10, control.TotalHeight);

				// A request from someone this window does not show adds nothing.
				int before = control.TotalHeight;
				files.Request("p1", "stranger");
				Assert.Equal(before, control.TotalHeight);
				files.Request("p2", "friend");
				Assert.True(control.TotalHeight > before);

				// Painting runs through every item kind added above.
				chat.Render(CPF.Drawing.DrawingContext.FromBitmap(new CPF.Drawing.Bitmap(400, 300)));
			}
			finally
			{
				chat.Dispose();
			}
		}

		[Fact]
		public void ImagesShrinkToTheLongerSideKeepingTheRatio()
		{
			Assert.Equal(new System.Drawing.Size(100, 50), ChatRenderHelper.GetBitmapMaxSize(new System.Drawing.Size(400, 200), 100));
			Assert.Equal(new System.Drawing.Size(50, 150), ChatRenderHelper.GetBitmapMaxSize(new System.Drawing.Size(100, 300), 150));
			Assert.Equal(new System.Drawing.Size(50, 80), ChatRenderHelper.GetBitmapMaxSize(new System.Drawing.Size(50, 80), 100));
		}

		private sealed class Pager : ESBasic.Widget.IPageController
		{
			private int current;
			public event CbGeneric CurrentPageIndexChanged;
			public event CbGeneric PageCountChanged;
			public int Sets;
			public int PageCount { get; set; }
			public int CurrentPageIndex
			{
				get { return this.current; }
				set { this.current = value; this.Sets++; this.CurrentPageIndexChanged?.Invoke(); }
			}
		}

		[Fact]
		public void CoursewarePageButtonsStayWithinThePages()
		{
			var window = new CPF.Controls.Window();
			var navigator = new global::PageNavigation.PageNavigator();
			window.Children.Add(navigator);
			window.Show();
			try
			{
				var pages = new Pager { PageCount = 3 };
				navigator.BindController(pages);
				CPF.Controls.TextBlock current = navigator.FindPresenterByName<CPF.Controls.TextBlock>("lblCurrentPage");
				Assert.Equal("1", current.Text);
				Action<string> click = name => navigator.FindPresenterByName<CPF.Controls.Button>(name).RaiseEvent("Click", EventArgs.Empty);

				click("btnNextPage");
				click("btnNextPage");
				click("btnNextPage");
				Assert.Equal(2, pages.CurrentPageIndex);
				Assert.Equal("3", current.Text);
				// On the last page another "next" does not set the page again.
				Assert.Equal(2, pages.Sets);

				click("btnFirstPage");
				Assert.Equal(0, pages.CurrentPageIndex);
				click("btnPreviousPage");
				Assert.Equal(0, pages.CurrentPageIndex);
				click("btnLastPage");
				Assert.Equal(2, pages.CurrentPageIndex);
			}
			finally
			{
				window.Close();
			}
		}

		[Fact]
		public void RemoteControlKeysMapBothWays()
		{
			Assert.Equal(CPF.Input.Keys.Enter, global::KeyCodeConverter.KeyCodeMap.GetKey(13));
			Assert.Equal(13, global::KeyCodeConverter.KeyCodeMap.GetCode(CPF.Input.Keys.Enter));
			Assert.Equal(CPF.Input.Keys.None, global::KeyCodeConverter.KeyCodeMap.GetKey(100000));
		}
	}
}
