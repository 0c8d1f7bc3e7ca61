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
		private sealed class Broadcasts : Broadcasting.Broadcaster
		{
			public event CbGeneric<string, string, int, byte[]> BroadcastReceived;
			public bool GroupNotifyEnabled { get; set; }
			public bool UseGroupNotifyThread { get; set; }
			public void Broadcast(string groupID, int broadcastType, byte[] data, ActionTypeOnChannelIsBusy action) { }
			public void Raise(string sourceUserID, string groupID, int broadcastType, byte[] data) { this.BroadcastReceived(sourceUserID, groupID, broadcastType, data); }
		}

		private sealed class Sent : Messaging.IInformationService
		{
			public string UserID;
			public int InformationType;
			public byte[] Blob;
			public void Send(string userID, int informationType, byte[] info) { }
			public bool Send(string userID, int informationType, byte[] info, bool post, ActionTypeOnChannelIsBusy action) { return true; }
			public bool SendInformation(string userID, int informationType, byte[] info, string tag, string sourceID, int maxPending, bool discardable) { return true; }
			public byte[] RequestWithResponse(string userID, int informationType, byte[] info) { return null; }
			public void SendBlob(string userID, int informationType, byte[] blob, int fragmentSize) { this.UserID = userID; this.InformationType = informationType; this.Blob = blob; }
			public void AddRelayHandler(CbGeneric<Messaging.Envelope> handler) { }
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

		[Fact]
		public void AMembersCoursewareListDeletesTheFilesItLeavesOutButNotThoseTheListingSkips()
		{
			SOLTADEXInfoTypes infoTypes = new SOLTADEXInfoTypes();
			WBBroadcastTypes types = new WBBroadcastTypes();
			Broadcasts broadcasts = new Broadcasts();
			global::CoursewareTransfer.Client.CoursewareTransferHandler courseware = new global::CoursewareTransfer.Client.CoursewareTransferHandler();
			courseware.LocalDirectory = Path.Combine(Path.GetTempPath(), "wb-" + Guid.NewGuid().ToString("N"));
			PaintCache.WorkManager works = new PaintCache.WorkManager(new Size(800, 600), infoTypes, broadcasts, types, courseware);
			new PaintRelay.PaintSessionHandler().Init(infoTypes.GetWhiteboardWork, types, works, broadcasts, new Sent());
			string folder = Path.Combine(courseware.LocalDirectory, "room1");
			string skipped = "b.pdf" + Localization.ResourceCipher.ReadEmbeddedString(20380);
			Directory.CreateDirectory(folder);
			foreach (string name in new[] { "a.pdf", "c.pdf", skipped })
			{
				File.WriteAllText(Path.Combine(folder, name), name);
			}
			try
			{
				works.GetWork("room1");
				Coursewares list = new Coursewares();
				list.Items.Add(new CoursewareItem("a.pdf", DateTime.Now, 5));
				broadcasts.Raise("u1", "room1", types.TagChanged, Serializer.GetInstance().Serialize<TagChangedContract>(new TagChangedContract(0, list.Serialize())));

				Assert.True(File.Exists(Path.Combine(folder, "a.pdf")));
				Assert.False(File.Exists(Path.Combine(folder, "c.pdf")));
				Assert.True(File.Exists(Path.Combine(folder, skipped)));
			}
			finally
			{
				Directory.Delete(courseware.LocalDirectory, true);
			}
		}

		// A member's page removal and re-sent page reach the room's work: the shown page stays the one shown, and a page
		// sent again under the ID the work holds takes the old one's place.
		[Fact]
		public void RemovingAnEarlierPageKeepsTheShownPageAndAPageSentAgainReplacesItsOldCopy()
		{
			SOLTADEXInfoTypes infoTypes = new SOLTADEXInfoTypes();
			WBBroadcastTypes types = new WBBroadcastTypes();
			Broadcasts broadcasts = new Broadcasts();
			global::CoursewareTransfer.Client.CoursewareTransferHandler courseware = new global::CoursewareTransfer.Client.CoursewareTransferHandler();
			courseware.LocalDirectory = Path.Combine(Path.GetTempPath(), "wb-" + Guid.NewGuid().ToString("N"));
			PaintCache.WorkManager works = new PaintCache.WorkManager(new Size(800, 600), infoTypes, broadcasts, types, courseware);
			new PaintRelay.PaintSessionHandler().Init(infoTypes.GetWhiteboardWork, types, works, broadcasts, new Sent());
			try
			{
				foreach (int id in new[] { 7, 8, 9 })
				{
					broadcasts.Raise("u1", "room1", types.AddPage, Serializer.GetInstance().Serialize<AddPageContract>(new AddPageContract { Page = new Page(id, null) }));
				}
				broadcasts.Raise("u1", "room1", types.CurrentPageIndexChanged, Serializer.GetInstance().Serialize<CurrentPageIndexChangedContract>(new CurrentPageIndexChangedContract { PageIndex = 2 }));
				broadcasts.Raise("u1", "room1", types.RemovePage, Serializer.GetInstance().Serialize<RemovePageContract>(new RemovePageContract(1)));
				Work work = works.GetWork("room1");
				Assert.Equal(8, work.CurrentPage.PageID);

				broadcasts.Raise("u1", "room1", types.AddPage, Serializer.GetInstance().Serialize<AddPageContract>(new AddPageContract { Page = new Page(8, null) }));
				Assert.Equal(3, work.PageCount);
				Assert.Equal(8, work.CurrentPage.PageID);
			}
			finally
			{
				Directory.Delete(courseware.LocalDirectory, true);
			}
		}

		[Fact]
		public void AWorkLoadedFromItsFileReportsChangesToItsViews()
		{
			Work saved = new Work();
			saved.NewPage().OnNewView(new LineView(new Point(1, 1), new Point(20, 20)));
			string path = Path.Combine(Path.GetTempPath(), "work-" + Guid.NewGuid().ToString("N"));
			try
			{
				saved.Save(path);
				Work loaded = Work.Load(path);
				int changes = 0;
				loaded.LineColorChanged += (pageID, viewID, color) => changes++;
				loaded.ViewChanged += pageID => changes++;
				((LineView)loaded.Pages[0].ViewList[0]).LineColor = Color.Red;
				Assert.Equal(2, changes);
			}
			finally
			{
				File.Delete(path);
			}
		}
	}
}
