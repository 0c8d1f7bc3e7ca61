using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using App.Discovery;
using FileCaching.Items;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application.FileTransfering;
using Xunit;

namespace SOLTADEX.Tests
{
	// File transfer between two users, each side's file components wired as DefaultChannel wires them; the
	// test hands each message on to the other side, as the server relays it.
	public class FileTransferTests : IDisposable
	{
		// A side's way out: keeps what it sends for the test to relay.
		private class Channel : ChannelManager
		{
			public BlockingCollection<Message> Sent = new BlockingCollection<Message>();
			public bool Send(Message message, bool needSendTimes, ActionTypeOnChannelIsBusy action) { this.Sent.Add(message); return true; }
			public bool? Connected { get { return true; } }
			public bool IsP2PChannelExist(string serviceType) { return false; }
			public bool SendP2P(Message request, bool bg, ActionTypeOnChannelIsBusy action) { throw new NotSupportedException(); }
			public bool SendToPeer(Message request, Messages.MessageKind kind, bool bg, string serviceType, ActionTypeOnChannelIsBusy action) { throw new NotSupportedException(); }
			public Message SendAndAwaitReply(Message request, int? ms) { throw new NotSupportedException(); }
			public Message SendP2PAndAwaitReply(Message request, int? ms) { throw new NotSupportedException(); }
			public void SendWithCallback(Message request, int cacheMS, Callbacks.ResponseCallback callback, object state) { throw new NotSupportedException(); }
			public void SendP2PWithCallback(Message request, int cacheMS, Callbacks.ResponseCallback callback, object state) { throw new NotSupportedException(); }
			public ResponseQueues.IResponseQueue GetResponseStore() { return null; }
		}

		private class Side
		{
			public Channel Channel = new Channel();
			public FileTransferCore.FileTransferManager Core = new FileTransferCore.FileTransferManager();
			public FileTransfer.FileTransferManager Sending = new FileTransfer.FileTransferManager();
			public DiscoveryBroadcaster Controller = new DiscoveryBroadcaster();
			public FileTransferHandling.MessageProcessor Processor = new FileTransferHandling.MessageProcessor();

			public Side(string userID)
			{
				PacketCodec codec = new PacketCodec();
				FileMessageTypeRoom types = new FileMessageTypeRoom();
				types.Initialize();
				this.Core.SetLogger(new ESBasic.Loggers.EmptyAgileLogger());
				this.Sending.SetLogger(new ESBasic.Loggers.EmptyAgileLogger());
				this.Core.TTL4ResumedFileItem = 600;
				this.Sending.SetPeerNetwork(this.Channel);
				this.Sending.SetOptions(codec);
				this.Sending.SetTransferPriority(1048576);
				this.Sending.SetPaused(true);
				this.Sending.Initialize(userID, types.FilePackageData);
				this.Controller.SetLogger(new ESBasic.Loggers.EmptyAgileLogger());
				this.Controller.SetFileMessageTypes(types);
				this.Controller.SetSerializer(codec);
				this.Controller.Channel(this.Channel);
				this.Controller.SetCoreTransferManager(this.Core);
				this.Controller.SetTransferManager(this.Sending);
				this.Controller.SetRootPath(userID);
				this.Processor.SetMessageTypes(types);
				this.Processor.SetMessageParser(codec);
				this.Processor.SetTransferManager(this.Sending);
				this.Processor.SetFileSender(this.Core);
				this.Processor.SetRequestDispatcher(this.Controller);
			}

			// Hands the next message this side sent to the other side.
			public Message RelayTo(Side other)
			{
				Message message;
				Assert.True(this.Channel.Sent.TryTake(out message, 5000), "nothing sent");
				other.Processor.ProcessMessage(message);
				return message;
			}
		}

		private readonly string source = Path.GetTempFileName();
		private readonly string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		public FileTransferTests()
		{
			byte[] data = new byte[1048576 * 2 + 1000];
			new Random(7).NextBytes(data);
			File.WriteAllBytes(this.source, data);
		}

		public void Dispose()
		{
			File.Delete(this.source);
			File.Delete(this.target);
		}

		// Ann sends bob a file of three packages; the connection breaks after the first. Once ann is back, her
		// file is offered again under its ID, bob accepts from the bytes he kept, and the rest makes it whole.
		[Fact]
		public void AFileBrokenOffAfterItsFirstPackageResumesFromTheBytesKeptAndArrivesWhole()
		{
			Side ann = new Side("ann"), bob = new Side("bob");
			List<string> offers = new List<string>();
			bob.Controller.FileRequestReceived += (projectID, senderID, fileName, totalSize, resumedItem, comment) => offers.Add(senderID + " " + totalSize + " " + (resumedItem == null ? 0 : ((CacheFileItem)resumedItem).GetBytesDownloaded()));
			List<ulong> progress = new List<ulong>();
			bob.Core.AddProgressHandler((projectID, total, transferred) => progress.Add(transferred));
			string id;
			ann.Controller.BeginSendFile("bob", this.source, "c", out id);
			ann.RelayTo(bob);
			bob.Controller.BeginReceiveFile(id, this.target);
			bob.RelayTo(ann);
			ann.RelayTo(bob);
			Message lost;
			for (int i = 0; i < 2; i++)
			{
				Assert.True(ann.Channel.Sent.TryTake(out lost, 5000));
			}

			// Ann's connection breaks; bob sees her go offline.
			ann.Core.CancelAllSelfOffline();
			ann.Sending.CancelAllTasks();
			bob.Core.CancelDestOffline("ann");
			Assert.False(File.Exists(this.target));

			ann.Controller.SendPendingFiles();
			ann.RelayTo(bob);
			bob.Controller.BeginReceiveFile(id, this.target);
			Message answer = bob.RelayTo(ann);
			Assert.Equal(1048576UL, new PacketCodec().ParseBody<RejectOrAcceptFileContract>(answer).ReceivedCount);
			ann.RelayTo(bob);
			ann.RelayTo(bob);

			Assert.Equal(new[] { "ann 2098152 0", "ann 2098152 1048576" }, offers);
			Assert.Equal(new ulong[] { 1048576, 2097152, 2098152 }, progress);
			Assert.Equal(File.ReadAllBytes(this.source), File.ReadAllBytes(this.target));
			bob.RelayTo(ann);
			Assert.Null(ann.Sending.GetTask(id));
		}

		// A file received whole is not broken off by the stall check that runs after it.
		[Fact]
		public void AFileReceivedWholeIsNotDisruptedByALaterStallCheck()
		{
			FileTransfer.FileSendSession session = new FileTransfer.FileSendSession(new ESBasic.Loggers.EmptyAgileLogger(), "p1", this.target, 3, ".tmp");
			List<string> disrupted = new List<string>();
			session.AddFileSendedListener((projectID, total, transferred) => { });
			session.AddFileTransDisruptedListener((projectID, type, cause) => disrupted.Add(projectID + " " + type));
			session.SendFilePackage(new SOLTADEX.Communication.Plus.FileTransceiver.FilePackage { ProjectID = "p1", Index = 1, Data = new byte[] { 1, 2, 3 } });
			session.ProcessPending();
			session.ProcessPending();
			Assert.Empty(disrupted);
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(this.target));

			// A file received again under the same name replaces the one there.
			session = new FileTransfer.FileSendSession(new ESBasic.Loggers.EmptyAgileLogger(), "p2", this.target, 2, ".tmp");
			session.AddFileSendedListener((projectID, total, transferred) => { });
			session.AddFileTransDisruptedListener((projectID, type, cause) => disrupted.Add(projectID + " " + type));
			session.SendFilePackage(new SOLTADEX.Communication.Plus.FileTransceiver.FilePackage { ProjectID = "p2", Index = 1, Data = new byte[] { 4, 5 } });
			Assert.Empty(disrupted);
			Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(this.target));
		}
	}
}
