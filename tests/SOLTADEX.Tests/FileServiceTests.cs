using System.Collections.Generic;
using App.Discovery;
using ESBasic;
using FileCaching.Queries;
using ServerInfo;
using SOLTADEX.Communication.Plus.FileTransceiver;
using Xunit;

namespace SOLTADEX.Tests
{
	public class FileServiceTests
	{
		private static (DiscoveryBroadcaster, FileTransferCore.FileTransferManager) Build()
		{
			FileTransferCore.FileTransferManager core = new FileTransferCore.FileTransferManager();
			DiscoveryBroadcaster service = new DiscoveryBroadcaster(4530);
			service.SetCoreTransferManager(core);
			return (service, core);
		}

		[Fact]
		public void RefusedOfferReachesTheServicesDisruptionListener()
		{
			var (service, core) = Build();
			List<FileTransDisrupttedType> seen = new List<FileTransDisrupttedType>();
			service.FileReceivingEvents.AddDisruptionListener(new CbGeneric<FileTransferInfo, FileTransDisrupttedType>((info, type) => seen.Add(type)));
			FileTransferTask task = new FileTransferTask();
			task.SetSourcePath("p1");
			core.AddOutgoingTask(task);
			core.RejectOutgoing("p1");
			Assert.Equal(new[] { FileTransDisrupttedType.RejectAccepting }, seen);
			Assert.Null(core.GetOutgoingTask("p1"));
		}

		[Fact]
		public void ReceivingAnUnknownProjectStartsNothing()
		{
			var (service, core) = Build();
			int started = 0;
			service.FileReceivingEvents.AddFileSentListener(new CbGeneric<FileTransferInfo>(info => started++));
			service.BeginReceiveFile("none", "/tmp/none");
			Assert.Equal(0, started);
			Assert.Null(core.FindTask("none"));
		}
	}
}
