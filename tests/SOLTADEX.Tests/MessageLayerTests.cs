using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Plus.Application;
using SOLTADEX.Communication.Plus.Application.Basic;
using SOLTADEX.Communication.Plus.Application.Contacts;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
using SOLTADEX.Communication.Plus.Application.DynamicGroup;
using SOLTADEX.Communication.Plus.Application.FileTransfering;
using SOLTADEX.Communication.Plus.Application.P2PSession;
using SOLTADEX.Communication.Plus.Core;
using SOLTADEX.Contracts;
using Xunit;

namespace SOLTADEX.Tests
{
	// The message layer both engines stand on: contract serializer, message-type rooms, header and codec.
	public class MessageLayerTests
	{
		private static BaseMessageTypeRoom[] Rooms()
		{
			BaseMessageTypeRoom[] rooms = { new BasicMessageTypeRoom(), new CustomizeMessageTypeRoom(), new FileMessageTypeRoom(), new P2PSessionMessageTypeRoom(), new ContactsMessageTypeRoom(), new DynamicGroupMessageTypeRoom() };
			foreach (BaseMessageTypeRoom room in rooms)
			{
				room.Initialize();
			}
			return rooms;
		}

		// What the transport does with received bytes: read the header, then hand the body to the codec.
		private static Message Receive(byte[] bytes)
		{
			PacketCodec codec = new PacketCodec();
			BeaconMessageType header = codec.ParsePacket(bytes, 0);
			// The transport drops a header whose first byte is not the codec's version.
			Assert.Equal(codec.GetVersion(), header.GetPriority());
			Assert.Equal(bytes.Length, header.GetPacketSize() + header.GetBodyLength());
			return new MessageBuffer(header, bytes, header.GetPacketSize(), new IPEndPoint(IPAddress.Loopback, 4000));
		}

		[Fact]
		public void EachKindOfMessageTheEnginesSendComesBackWithTheSameHeaderAndBody()
		{
			PacketCodec codec = new PacketCodec();
			BasicMessageTypeRoom basic = new BasicMessageTypeRoom();
			basic.Initialize();
			CustomizeMessageTypeRoom customize = new CustomizeMessageTypeRoom();
			customize.Initialize();

			// Logon answer.
			Message logon = codec.CreateMessage("_0", basic.Logon, new ResLogonContract(LogonResult.Failed, "busy", true, false, true), "alice", 42);
			Message got = Receive(logon.ToBytes());
			Assert.Equal(basic.Logon, got.Header.MessageType);
			Assert.Equal("_0", got.Header.UserID);
			Assert.Equal("alice", got.Header.DestUserID);
			Assert.Equal(42, got.Header.MessageID);
			ResLogonContract res = codec.ParseBody<ResLogonContract>(got);
			Assert.Equal(LogonResult.Failed, res.LogonResult);
			Assert.Equal("busy", res.FailureCause);
			Assert.True(res.P2PEnabled && res.UseAsP2PServer && !res.GroupRelationEnabled);

			// Customised information, relayed to another user.
			Message info = codec.CreateMessage("alice", customize.InformationBySend, new BinaryInformationContract(340, new byte[] { 9, 8, 7 }), "bob");
			got = Receive(info.ToBytes());
			Assert.Equal(customize.InformationBySend, got.Header.MessageType);
			Assert.Equal(info.Header.MessageID, got.Header.MessageID);
			Assert.Equal("bob", got.Header.DestUserID);
			BinaryInformationContract bic = codec.ParseBody<BinaryInformationContract>(got);
			Assert.Equal(340, bic.InformationType);
			Assert.Equal(new byte[] { 9, 8, 7 }, bic.Content);

			// The last fragment of a blob.
			Message blob = codec.CreateMessage("alice", customize.BlobInformation, new BlobFragmentContract(5, 341, 2, new byte[1200], true), "bob");
			got = Receive(blob.ToBytes());
			Assert.Equal(customize.BlobInformation, got.Header.MessageType);
			BlobFragmentContract fragment = codec.ParseBody<BlobFragmentContract>(got);
			Assert.Equal(5, fragment.BlobID);
			Assert.Equal(341, fragment.InformationType);
			Assert.Equal(2, fragment.FragmentIndex);
			Assert.Equal(1200, fragment.Fragment.Length);
			Assert.True(fragment.IsLast);

			// A message without a body, and the answer header the codec builds for a request.
			got = Receive(codec.CreateMessage<BinaryInformationContract>("alice", customize.Request, null, "bob").ToBytes());
			Assert.Null(codec.ParseBody<BinaryInformationContract>(got));
			MessageHeader answer = codec.CreateResponseHeader(got.Header);
			Assert.Equal("bob", answer.UserID);
			Assert.Equal("alice", answer.DestUserID);
			Assert.Equal(got.Header.MessageID, answer.MessageID);
			Assert.Equal("alice", got.Header.UserID);
		}

		[Fact]
		public void BinaryHeaderReadsWhatItWritesUpToTheUserIDLimit()
		{
			int limit = (BeaconMessageType.FixedSize - 14) / 2;
			string longest = new string('u', limit);
			BeaconMessageType header = new BeaconMessageType(longest, 65535, 123456, new string('d', limit), -7);
			header.SetClientType(SOLTADEX.Communication.Basic.ClientType.Linux);
			header.SetPriority(3);
			byte[] bytes = new byte[BeaconMessageType.FixedSize + 2];
			header.Serialize(bytes, 2);
			BeaconMessageType read = BeaconMessageType.Parse(bytes, 2);
			Assert.Equal(longest, read.UserID);
			Assert.Equal(new string('d', limit), read.DestUserID);
			Assert.Equal(65535, read.MessageType);
			Assert.Equal(-7, read.MessageID);
			Assert.Equal(123456, read.GetBodyLength());
			Assert.Equal(SOLTADEX.Communication.Basic.ClientType.Linux, read.GetClientType());
			Assert.Equal(3, read.GetPriority());

			// One byte over the limit cannot be written, and a length byte over it is not read.
			Assert.ThrowsAny<Exception>(() => new BeaconMessageType(longest + "x", 1, 0, null, 1).Serialize());
			bytes[2 + 12] = (byte)(limit + 1);
			Assert.Null(BeaconMessageType.Parse(bytes, 2));
		}

		[Fact]
		public void BlobFragmentsJoinIntoOneInformationOnceTheLastHasCome()
		{
			BlobAssembler assembler = new BlobAssembler();
			Assert.Null(assembler.AddFragment("alice", "bob", new BlobFragmentContract(9, 341, 0, new byte[] { 1, 2 }, false)));
			// Another sender's blob with the same ID stays apart.
			Assert.Null(assembler.AddFragment("carol", "bob", new BlobFragmentContract(9, 341, 0, new byte[] { 7 }, false)));
			Assert.Null(assembler.AddFragment("alice", "bob", new BlobFragmentContract(9, 341, 1, new byte[] { 3 }, false)));
			Messaging.Envelope whole = assembler.AddFragment("alice", "bob", new BlobFragmentContract(9, 341, 2, new byte[] { 4, 5 }, true));
			Assert.Equal("alice", whole.GetLabel());
			Assert.Equal("bob", whole.DestID);
			Assert.Equal(341, whole.GetRetryCount());
			Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, whole.GetPayload());

			// A blob whose middle fragment is missing is not given; one the sender dropped by going offline neither.
			Assert.Null(assembler.AddFragment("alice", "bob", new BlobFragmentContract(10, 341, 0, new byte[] { 1 }, false)));
			Assert.Null(assembler.AddFragment("alice", "bob", new BlobFragmentContract(10, 341, 2, new byte[] { 3 }, true)));
			// The middle fragment, handled after the last (the server's workers take fragments in any order), completes it.
			Assert.Equal(new byte[] { 1, 2, 3 }, assembler.AddFragment("alice", "bob", new BlobFragmentContract(10, 341, 1, new byte[] { 2 }, false)).GetPayload());
			assembler.RemoveUser("carol");
			Assert.Null(assembler.AddFragment("carol", "bob", new BlobFragmentContract(9, 341, 1, new byte[] { 8 }, true)));
		}

		[Fact]
		public void ContractSerializerRoundTripsACustomMessage()
		{
			CumtomMessageContract sent = new CumtomMessageContract { MsgType = 7, Msg = new byte[] { 1, 2, 250 }, Tag = "room-1" };
			byte[] bytes = PropertySerialization.Serializer.GetInstance().Serialize(sent);
			CumtomMessageContract got = PropertySerialization.Serializer.GetInstance().Deserialize<CumtomMessageContract>(bytes, 0);
			Assert.Equal(7, got.MsgType);
			Assert.Equal(sent.Msg, got.Msg);
			Assert.Equal("room-1", got.Tag);

			CumtomMessageContract empty = PropertySerialization.Serializer.GetInstance().Deserialize<CumtomMessageContract>(PropertySerialization.Serializer.GetInstance().Serialize(new CumtomMessageContract()), 0);
			Assert.Null(empty.Msg);
			Assert.Null(empty.Tag);
		}

		[Fact]
		public void RoomCodesAreUniqueAndContainsTellsTheirsFromOthers()
		{
			BaseMessageTypeRoom[] rooms = Rooms();
			Dictionary<int, string> owner = new Dictionary<int, string>();
			foreach (BaseMessageTypeRoom room in rooms)
			{
				foreach (PropertyInfo p in room.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
				{
					if (!p.CanWrite || p.PropertyType != typeof(int))
					{
						continue;
					}
					int code = (int)p.GetValue(room);
					Assert.False(owner.ContainsKey(code), code + " used by " + (owner.ContainsKey(code) ? owner[code] : "") + " and " + p.Name);
					owner[code] = p.Name;
					Assert.True(room.Contains(code));
					foreach (BaseMessageTypeRoom other in rooms)
					{
						Assert.True(other == room || !other.Contains(code), room.GetType().Name + "." + p.Name + " claimed by " + other.GetType().Name);
					}
				}
			}
		}
	}
}
