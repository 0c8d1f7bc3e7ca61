using System;
using System.Collections.Generic;
using App.Discovery;
using ClientNetwork;
using Messaging.Handlers;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application.FileTransfering;
using Xunit;

namespace SOLTADEX.Tests
{
	// The server's file message handler wired as ChatClient wires it.
	public class FileRouterTests
	{
		private readonly FileMessageTypeRoom types = new FileMessageTypeRoom();
		private readonly PacketCodec codec = new PacketCodec();
		private readonly FileTransferCore.FileTransferManager core = new FileTransferCore.FileTransferManager();
		private readonly FileTransfer4.FileTransferManager sending = new FileTransfer4.FileTransferManager();
		private readonly DiscoveryBroadcaster service = new DiscoveryBroadcaster(4530);
		private readonly MessageRouter router = new MessageRouter();

		public FileRouterTests()
		{
			this.types.Initialize();
			MessageHandlerBase channel = new MessageHandlerBase();
			this.sending.SetSender(channel);
			this.sending.SetOptions(this.codec);
			this.router.SetMessageTypes(this.types);
			this.router.Channel = channel;
			this.router.SetMessageParser(this.codec);
			this.router.SetTransferManager(this.sending);
			this.router.SetCoreTransferManager(this.core);
			this.router.SetRequestDispatcher(this.service);
			this.service.SetCoreTransferManager(this.core);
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
	}
}
