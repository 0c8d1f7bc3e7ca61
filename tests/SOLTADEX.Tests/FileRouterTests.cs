using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using App.Discovery;
using ClientNetwork;
using Messaging.Handlers;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application.FileTransfering;
using SOLTADEX.Communication.Plus.FileTransceiver;
using Xunit;

namespace SOLTADEX.Tests
{
	// The server's file message handler and file service wired as ChatClient wires them.
	public class FileRouterTests : IDisposable
	{
		// Keeps what the server sends to its users.
		private class Channel : IChannelHandler
		{
			public BlockingCollection<Message> Sent = new BlockingCollection<Message>();

			public void SendMessage(bool post, Message message, ActionTypeOnChannelIsBusy action) { this.Sent.Add(message); }

			public bool SendMessage(bool post, Message message, string destUserID, ActionTypeOnChannelIsBusy action) { this.Sent.Add(message); return true; }

			public void SendMessage(bool post, Message message, IEnumerable<string> destUserIDs, ActionTypeOnChannelIsBusy action) { this.Sent.Add(message); }

			public bool SendWithHandler(Message message, string destUserID, string tag, int maxPending, bool discardable) { this.Sent.Add(message); return true; }
		}

		private readonly FileMessageTypeRoom types = new FileMessageTypeRoom();
		private readonly PacketCodec codec = new PacketCodec();
		private readonly Channel channel = new Channel();
		private readonly FileTransferCore.FileTransferManager core = new FileTransferCore.FileTransferManager();
		private readonly FileTransfer.FileTransferManager sending = new FileTransfer.FileTransferManager();
		private readonly DiscoveryBroadcaster service = new DiscoveryBroadcaster(4530);
		private readonly MessageRouter router = new MessageRouter();
		private readonly string path = Path.GetTempFileName();

		public FileRouterTests()
		{
			this.types.Initialize();
			this.sending.SetSender(this.channel);
			this.sending.SetOptions(this.codec);
			this.sending.SetTransferPriority(4);
			this.sending.Initialize("_0", this.types.FilePackageData);
			this.service.SetTransferManager(this.sending);
			this.service.SetFileMessageTypes(this.types);
			this.service.SetCoreTransferManager(this.core);
			this.service.SetSerializer(this.codec);
			this.service.SetMessageChannel(this.channel);
			this.service.SetRootPath("_0");
			this.router.SetMessageTypes(this.types);
			this.router.Channel = this.channel;
			this.router.SetMessageParser(this.codec);
			this.router.SetTransferManager(this.sending);
			this.router.SetCoreTransferManager(this.core);
			this.router.SetRequestDispatcher(this.service);
			File.WriteAllBytes(this.path, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 });
		}

		public void Dispose()
		{
			File.Delete(this.path);
		}

		// The server offers its file to bob, as the courseware handler does.
		private string Offer()
		{
			string projectID;
			((IRunnable)this.service).BeginSendFile("bob", this.path, "c", out projectID);
			BeginSendFileContract offer = this.codec.ParseBody<BeginSendFileContract>(this.channel.Sent.Take());
			Assert.Equal(projectID, offer.ProjectID);
			Assert.Equal(10UL, offer.TotalSize);
			return projectID;
		}

		private Message Answer(string projectID, bool agree)
		{
			RejectOrAcceptFileContract answer = new RejectOrAcceptFileContract { ProjectID = projectID, Agree = agree, RejectCause = agree ? null : "busy" };
			return this.router.ProcessMessage(this.codec.CreateMessage("bob", this.types.RejectOrAcceptFile, answer, null));
		}

		[Fact]
		public void AnOfferToTheServerRegistersTheTaskAndTellsTheFileService()
		{
			List<string> offers = new List<string>();
			this.service.FileRequestReceived += (projectID, senderID, fileName, totalSize, resumedItem, comment) => offers.Add(projectID + " " + senderID + " " + fileName + " " + totalSize + " " + comment);
			BeginSendFileContract offer = new BeginSendFileContract { ProjectID = "p1", OriginPath = "/home/alice/slides.pdf", LastUpdateTime = new DateTime(2026, 1, 2), TotalSize = 1234, Comment = "c" };
			Message message = this.codec.CreateMessage("alice", this.types.BeginSendFile, offer, null);
			Assert.True(this.router.CanProcess(message.Header.MessageType));
			Assert.Null(this.router.ProcessMessage(message));
			Assert.Equal(new[] { "p1 alice slides.pdf 1234 c" }, offers);
			Assert.Equal("/home/alice/slides.pdf", this.core.GetOutgoingTask("p1").GetLocalFilePath());
		}

		[Fact]
		public void ARefusalEndsTheOutgoingTaskAndTellsTheFileService()
		{
			string projectID = this.Offer();
			List<string> answers = new List<string>();
			this.service.FileResponseReceived += (task, agree) => answers.Add(task.GetStatusText() + " " + agree);
			Assert.Null(this.Answer(projectID, false));
			Assert.Equal(new[] { "busy False" }, answers);
			Assert.Null(this.sending.GetTask(projectID));
			Assert.Empty(this.channel.Sent);
		}

		[Fact]
		public void AnAcceptedFileGoesOutInNumberedPackages()
		{
			string projectID = this.Offer();
			Assert.Null(this.Answer(projectID, true));
			List<byte> received = new List<byte>();
			for (byte index = 1; index <= 3; index++)
			{
				Message message;
				Assert.True(this.channel.Sent.TryTake(out message, 5000));
				Assert.Equal("bob", message.Header.DestUserID);
				FilePackage package = this.codec.ParseBody<FilePackage>(message);
				Assert.Equal(index, package.Index);
				received.AddRange(package.Data);
			}
			Assert.Equal(File.ReadAllBytes(this.path), received.ToArray());
		}
	}
}
