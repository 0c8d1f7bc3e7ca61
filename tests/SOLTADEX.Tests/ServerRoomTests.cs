using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using App.Authentication;
using BroadcastGroups;
using Chat.Membership;
using EventFilters;
using InformationHandling;
using Messaging.Handlers;
using Messaging;
using MessageDispatch;
using ProcessorCaching;
using Resources;
using Session.Gateway;
using Soltadex.Server.Chat;
using SOLTADEX.Communication.Basic;
using SOLTADEX.Communication.Basic.Server.UserManagement;
using SOLTADEX.Communication.Plus.Application.Basic;
using SOLTADEX.Communication.Plus.Application.CustomizeInfo;
using StateModels;
using Streaming.Transport;
using UserSessions;
using SOLTADEX.Contracts;
using SOLTADEX.CoursewareTransfer;
using SOLTADEX.Paint;
using Xunit;

namespace SOLTADEX.Tests
{
	// The application layer of the 009 server over the engine: information-type sets, rooms, relays.
	public class ServerRoomTests
	{
		private static List<int> Codes(object types)
		{
			return types.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
				.Where(p => p.PropertyType == typeof(int)).Select(p => (int)p.GetValue(types)).ToList();
		}

		[Fact]
		public void CoursewareAndChatTypesShareTheCustomiseChannelWithoutClaimingEachOthersCodes()
		{
			SOLTADEXInfoTypes chat = new SOLTADEXInfoTypes();
			CoursewareTransferTypes courseware = new CoursewareTransferTypes();

			Assert.True(chat.Contains(chat.CumtomMessage));
			Assert.False(chat.Contains(999));
			Assert.Equal(new List<int> { -299, -298, -297 }, Codes(courseware));
			Assert.All(Codes(courseware), code => Assert.False(chat.Contains(code)));
		}

		[Fact]
		public void WhiteboardBroadcastTypesAreNumberedDistinctlyTheSameOnEverySide()
		{
			List<int> codes = Codes(new WBBroadcastTypes());

			Assert.Equal(codes.Count, codes.Distinct().Count());
			Assert.Equal(codes, Codes(new WBBroadcastTypes()));
			Assert.DoesNotContain(0, codes);
		}

		// The loopback engine (as ChatClient.Initialize wires it), verifying with the default verifier; the
		// server's handlers see it as their ChatHost.
		private class Engine : LoopbackEngine
		{
			public Engine(IConnectionHost host)
				: base(host, users => Authenticator(users), ServerMode.ReplaceOld)
			{
			}

			private static Authentication.IAuthenticator Authenticator(IUserManager users)
			{
				UserVerifierAdapter authenticator = new UserVerifierAdapter();
				authenticator.Initialize(null, users, null);
				return authenticator;
			}

			// A client that logs on over loopback and stays until disposed.
			public LoopbackClient LogOn(string userID)
			{
				LoopbackClient client = new LoopbackClient(this, userID);
				client.Logon("pw");
				return client;
			}
		}

		[Fact]
		public void TheFirstVideoJoinCreatesTheRoomAndAMemberWhoGoesIsTakenOutOfIt()
		{
			using (Engine engine = new Engine(null))
			{
				BlockingCollection<string> events = new BlockingCollection<string>();
				ChatMembershipManager rooms = new ChatMembershipManager();
				rooms.AttachServer(engine);
				rooms.AddJoinedHandler((room, user, members, type) => events.Add("joined " + room + " " + user + " " + string.Join(",", members) + " " + type));
				rooms.AddLeftHandler((room, user, members, type) => events.Add("left " + room + " " + user + " " + string.Join(",", members) + " " + type));

				using (LoopbackClient ann = engine.LogOn("ann"))
				using (LoopbackClient bob = engine.LogOn("bob"))
				{
					Assert.Null(rooms.GetGroupMembers(ChatType.Video, "r1"));
					Assert.Equal(new[] { "ann" }, rooms.JoinGroup("ann", "r1", ChatType.Video));
					Assert.Equal(new[] { "ann", "bob" }, rooms.JoinGroup("bob", "r1", ChatType.Video));
					Assert.Equal(new[] { "ann", "bob" }, rooms.JoinGroup("bob", "r1", ChatType.Video));
					Assert.Null(rooms.GetGroupMembers(ChatType.Audio, "r1"));
					string e;
					Assert.True(events.TryTake(out e, 1000)); Assert.Equal("joined r1 ann ann Video", e);
					Assert.True(events.TryTake(out e, 1000)); Assert.Equal("joined r1 bob ann,bob Video", e);
					Assert.False(events.TryTake(out e, 100));

					bob.Dispose();
					Assert.True(events.TryTake(out e, 5000), "no left event within 5 s"); Assert.Equal("left r1 bob ann Video", e);
					Assert.Equal(new[] { "ann" }, rooms.GetGroupMembers(ChatType.Video, "r1"));

					rooms.LeaveGroup("ann", "r1", ChatType.Video);
					Assert.True(events.TryTake(out e, 1000)); Assert.Equal("left r1 ann  Video", e);
					Assert.Null(rooms.GetGroupMembers(ChatType.Video, "r1"));
				}
			}
		}

		private static byte[] Bytes<T>(T o) { return PropertySerialization.Serializer.GetInstance().Serialize<T>(o); }

		private static T Body<T>(Engine engine, Message message)
		{
			return PropertySerialization.Serializer.GetInstance().Deserialize<T>(engine.Codec.ParseBody<BinaryInformationContract>(message).Content, 0);
		}

		private static void Send(Engine engine, LoopbackClient tcp, string userID, int type, int informationType, byte[] info)
		{
			tcp.Send(engine.Codec.CreateMessage(userID, type, new BinaryInformationContract(informationType, info), null).ToBytes());
		}

		[Fact]
		public void JoiningAVideoRoomIsAnnouncedToTheOthersAndARoomMessageReachesTheServer()
		{
			ChatSessionHandler handler = new ChatSessionHandler();
			SOLTADEXInfoTypes types = new SOLTADEXInfoTypes();
			using (Engine engine = new Engine(new CompositeConnectionHost(handler)))
			{
				handler.Initialize(engine, types, new SOLTADEXConfiguration(), new App.Relations.RelationIndex(), null, null);
				BlockingCollection<string> events = new BlockingCollection<string>();
				handler.ChatGroupJoined += (type, user, room) => events.Add("joined " + type + " " + user + " " + room);
				handler.ChatGroupExited += (type, user, room) => events.Add("exited " + type + " " + user + " " + room);
				handler.CustomMessageReceived += (user, type, msg, tag) => events.Add("message " + user + " " + type + " " + BitConverter.ToString(msg) + " " + tag);

				using (LoopbackClient ann = engine.LogOn("ann"))
				using (LoopbackClient bob = engine.LogOn("bob"))
				{
					Send(engine, ann, "ann", engine.Customize.Request, types.RequestJoinChatGroup, Bytes(new ChatGroupContract("r1", ChatType.Video)));
					Assert.Equal(new List<string> { "ann" }, Body<List<string>>(engine, ann.Receive()));
					string e;
					Assert.True(events.TryTake(out e, 5000)); Assert.Equal("joined Video ann r1", e);

					Send(engine, bob, "bob", engine.Customize.Request, types.RequestJoinChatGroup, Bytes(new ChatGroupContract("r1", ChatType.Video)));
					Assert.Equal(new List<string> { "ann", "bob" }, Body<List<string>>(engine, bob.Receive()));
					Message notice = ann.Receive();
					Assert.Equal(types.JoinChatGroupNotify, engine.Codec.ParseBody<BinaryInformationContract>(notice).InformationType);
					Assert.Equal("bob", Body<ChatGroupNotifyContract>(engine, notice).UserID);
					Assert.True(events.TryTake(out e, 5000)); Assert.Equal("joined Video bob r1", e);

					Send(engine, ann, "ann", engine.Customize.InformationBySend, types.CumtomMessage, Bytes(new CumtomMessageContract { MsgType = 0, Msg = new byte[] { 1, 2 }, Tag = "r1" }));
					Assert.True(events.TryTake(out e, 5000)); Assert.Equal("message ann 0 01-02 r1", e);

					bob.Dispose();
					Assert.True(events.TryTake(out e, 5000)); Assert.Equal("exited Video bob r1", e);
					notice = ann.Receive();
					Assert.Equal(types.ExitChatGroupNotify, engine.Codec.ParseBody<BinaryInformationContract>(notice).InformationType);
					Assert.Equal(new List<string> { "ann" }, handler.GetChatGroupMembers(ChatType.Video, "r1"));
				}
			}
		}

		// The next room message relayed to this client (join notices skipped), or null when none comes.
		private static CumtomMessageContract Relayed(Engine engine, LoopbackClient tcp, int wait = 5000)
		{
			tcp.ReceiveTimeout = wait;
			try
			{
				while (true)
				{
					BinaryInformationContract info = engine.Codec.ParseBody<BinaryInformationContract>(tcp.Receive());
					if (info.InformationType == new SOLTADEXInfoTypes().CumtomMessage)
					{
						return PropertySerialization.Serializer.GetInstance().Deserialize<CumtomMessageContract>(info.Content, 0);
					}
				}
			}
			catch (System.IO.IOException)
			{
				return null;
			}
		}

		[Fact]
		public void TheConferenceServerKeepsItsRoomsAndRelaysEachRoomMessageAsItsHandlerSays()
		{
			ChatSessionHandler chat = new ChatSessionHandler();
			SOLTADEXInfoTypes types = new SOLTADEXInfoTypes();
			using (Engine engine = new Engine(new CompositeConnectionHost(chat)))
			{
				App.MultimediaServer.MultimediaServer2 server = LoopbackEngine.ServerBehindTheCheck(engine, chat);
				BlockingCollection<string> users = new BlockingCollection<string>();
				server.UserConnected += user => users.Add("on " + user);
				new GALREDEX.ServerLinux.CustomizeInfoHandler().Initialize(server);
				server.UserDisconnected += user => users.Add("off " + user);
				server.SomeoneJoinChatGroup += (type, user, room) => users.Add("joined " + user);
				Action<LoopbackClient, string, int, byte[], string> say = (tcp, user, type, data, tag) => Send(engine, tcp, user, engine.Customize.InformationBySend, types.CumtomMessage, Bytes(new CumtomMessageContract { MsgType = type, Msg = data, Tag = tag }));
				Func<LoopbackClient, string, GALREDEX.LinuxCore.GroupExtension> settings = (tcp, user) =>
				{
					say(tcp, user, 101, new byte[0], "r1");
					return Newtonsoft.Json.JsonConvert.DeserializeObject<GALREDEX.LinuxCore.GroupExtension>(System.Text.Encoding.UTF8.GetString(Relayed(engine, tcp).Msg));
				};

				using (LoopbackClient ann = engine.LogOn("ann"))
				using (LoopbackClient bob = engine.LogOn("bob"))
				using (LoopbackClient cat = engine.LogOn("cat"))
				{
					string e;
					foreach (string user in new[] { "ann", "bob", "cat" })
					{
						Assert.True(users.TryTake(out e, 5000)); Assert.Equal("on " + user, e);
					}
					foreach (var member in new[] { Tuple.Create(ann, "ann"), Tuple.Create(bob, "bob"), Tuple.Create(cat, "cat") })
					{
						Send(engine, member.Item1, member.Item2, engine.Customize.Request, types.RequestJoinChatGroup, Bytes(new ChatGroupContract("r1", ChatType.Video)));
						member.Item1.Receive();
						// The join is announced on another task; the room is made when the first one is.
						Assert.True(users.TryTake(out e, 5000)); Assert.Equal("joined " + member.Item2, e);
					}
					Assert.Equal("ann", settings(cat, "cat").ModeratorID);

					say(ann, "ann", 0, new byte[] { 7 }, "r1");
					Assert.Equal(new byte[] { 7 }, Relayed(engine, bob).Msg);
					Assert.Equal("r1", Relayed(engine, cat).Tag);
					say(bob, "bob", 1, BitConverter.GetBytes(true), "r1");
					Assert.Equal("r1-bob", Relayed(engine, ann).Tag);
					Assert.Equal("r1-bob", Relayed(engine, cat).Tag);
					say(cat, "cat", 2, BitConverter.GetBytes(true), "r1");
					say(ann, "ann", 2, BitConverter.GetBytes(true), "r1");
					CumtomMessageContract board = Relayed(engine, bob);
					Assert.Equal(Tuple.Create(2, "r1"), Tuple.Create(board.MsgType, board.Tag));
					Assert.Equal(2, Relayed(engine, cat).MsgType);
					say(ann, "ann", 52, new byte[] { 5 }, "r1-bob");
					CumtomMessageContract control = Relayed(engine, bob);
					Assert.Equal(Tuple.Create(52, "r1-ann"), Tuple.Create(control.MsgType, control.Tag));
					say(cat, "cat", 102, new byte[] { 1 }, "r1");
					Assert.Equal("r1-cat", Relayed(engine, ann).Tag);
					Assert.Equal("r1-cat", Relayed(engine, bob).Tag);
					Assert.Null(Relayed(engine, ann, 300));
					Assert.Null(Relayed(engine, cat, 300));
					GALREDEX.LinuxCore.GroupExtension room = settings(cat, "cat");
					Assert.Equal(Tuple.Create("bob", true), Tuple.Create(room.DesktopSharedUserID, room.IsModeratorWhiteBoardNow));

					bob.Dispose();
					Assert.True(users.TryTake(out e, 5000)); Assert.Equal("off bob", e);
					ann.Dispose();
					Assert.True(users.TryTake(out e, 5000)); Assert.Equal("off ann", e);
					room = settings(cat, "cat");
					Assert.Equal(Tuple.Create((string)null, false), Tuple.Create(room.DesktopSharedUserID, room.IsModeratorWhiteBoardNow));
				}
			}
		}

		// ann and cat share two rooms: cat's camera change (type 102) reaches ann once and not cat.
		[Fact]
		public void ACameraChangeFromAMemberOfTwoRoomsReachesEachOtherMemberOnce()
		{
			ChatSessionHandler chat = new ChatSessionHandler();
			SOLTADEXInfoTypes types = new SOLTADEXInfoTypes();
			using (Engine engine = new Engine(new CompositeConnectionHost(chat)))
			{
				App.MultimediaServer.MultimediaServer2 server = LoopbackEngine.ServerBehindTheCheck(engine, chat);
				new GALREDEX.ServerLinux.CustomizeInfoHandler().Initialize(server);
				BlockingCollection<string> joined = new BlockingCollection<string>();
				server.SomeoneJoinChatGroup += (type, user, room) => joined.Add(user);
				using (LoopbackClient ann = engine.LogOn("ann"))
				using (LoopbackClient cat = engine.LogOn("cat"))
				{
					foreach (string room in new[] { "r1", "r2" })
					{
						foreach (var member in new[] { Tuple.Create(ann, "ann"), Tuple.Create(cat, "cat") })
						{
							Send(engine, member.Item1, member.Item2, engine.Customize.Request, types.RequestJoinChatGroup, Bytes(new ChatGroupContract(room, ChatType.Video)));
							member.Item1.Receive();
							string e;
							Assert.True(joined.TryTake(out e, 5000)); Assert.Equal(member.Item2, e);
						}
					}
					Send(engine, cat, "cat", engine.Customize.InformationBySend, types.CumtomMessage, Bytes(new CumtomMessageContract { MsgType = 102, Msg = new byte[] { 1 }, Tag = "r1" }));
					Assert.Equal("r1-cat", Relayed(engine, ann).Tag);
					Assert.Null(Relayed(engine, ann, 300));
					Assert.Null(Relayed(engine, cat, 300));
				}
			}
		}

		[Fact]
		public void AnAudioMessageGoesToAMemberAsABlobAndOneForAnOfflineUserIsReportedNotPosted()
		{
			ChatSessionHandler chat = new ChatSessionHandler();
			SOLTADEXInfoTypes types = new SOLTADEXInfoTypes();
			using (Engine engine = new Engine(new CompositeConnectionHost(chat)))
			using (LoopbackClient ann = engine.LogOn("ann"))
			using (LoopbackClient bob = engine.LogOn("bob"))
			{
				App.MultimediaServer.MultimediaServer2 server = LoopbackEngine.ServerBehindTheCheck(engine, chat);
				BlockingCollection<string> failed = new BlockingCollection<string>();
				server.AudioMessagePostFailed += (dest, source, message) => failed.Add(dest + " " + source + " " + message.CreatorID + " " + message.SpanInMSecs);
				SOLTADEX.Passive.ShortMessages.AudioMessage note = new SOLTADEX.Passive.ShortMessages.AudioMessage(1, "ann", 3, new List<byte[]> { new byte[] { 1, 2 } });

				server.SendAudioMessage("bob", note);
				Message blob = bob.Receive();
				Assert.Equal(engine.Customize.BlobInformation, blob.Header.MessageType);
				SOLTADEX.Communication.Plus.Application.BlobFragmentContract fragment = engine.Codec.ParseBody<SOLTADEX.Communication.Plus.Application.BlobFragmentContract>(blob);
				Assert.Equal(Tuple.Create(types.AudioMessage, true), Tuple.Create(fragment.InformationType, fragment.IsLast));
				Assert.Equal(new byte[] { 1, 2 }, PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEX.Passive.ShortMessages.AudioMessage>(fragment.Fragment, 0).AudioList[0]);

				byte[] toOffline = engine.Codec.CreateMessage("ann", engine.Customize.InformationBySend, new BinaryInformationContract(types.AudioMessage, Bytes(note)), "zed").ToBytes();
				ann.Send(toOffline);
				string e;
				Assert.True(failed.TryTake(out e, 5000)); Assert.Equal("zed ann ann 3", e);
			}
		}

		private class NoAudioTo : SOLTADEX.Server.IGuestFilter
		{
			public string Guest;
			public List<string> Filter4Broadcast(MultimediaDeviceType type, string ownerID, List<string> guestList) { return guestList; }
			public bool Filter(MultimediaDeviceType type, string ownerID, string guestID) { return !(type == MultimediaDeviceType.Microphone && guestID == this.Guest); }
		}

		[Fact]
		public void TheChatHandlerLeavesWhiteboardWorkToThePaintRelayAndItsGuestFilterStopsAFrame()
		{
			ChatSessionHandler handler = new ChatSessionHandler();
			SOLTADEXInfoTypes types = new SOLTADEXInfoTypes();
			using (Engine engine = new Engine(new CompositeConnectionHost(handler)))
			{
				handler.Initialize(engine, types, new SOLTADEXConfiguration(), new App.Relations.RelationIndex(), null, null);
				Assert.True(handler.CanHandle(types.RequestJoinChatGroup));
				Assert.False(handler.CanHandle(types.GetWhiteboardWork));
				Assert.Equal(ESBasic.Security.SecurityHelper.MD5String("ann"), PropertySerialization.Serializer.GetInstance().Deserialize<SOLTADEXConfigurationContract>(handler.HandleQuery("ann", types.GetConfiguration, null), 0).Code);

				handler.GuestFilter = new NoAudioTo { Guest = "bob" };
				using (LoopbackClient ann = engine.LogOn("ann"))
				using (LoopbackClient bob = engine.LogOn("bob"))
				using (LoopbackClient cat = engine.LogOn("cat"))
				{
					Send(engine, ann, "ann", engine.Customize.InformationBySend, types.AudioFrameData2, Bytes(new SOLTADEX.Communication.Plus.Application.BlobAndTagContract(new byte[] { 3 }, "bob")));
					Send(engine, ann, "ann", engine.Customize.InformationBySend, types.AudioFrameData2, Bytes(new SOLTADEX.Communication.Plus.Application.BlobAndTagContract(new byte[] { 4 }, "cat")));
					Message frame = cat.Receive();
					Assert.Equal(types.AudioFrameData, engine.Codec.ParseBody<BinaryInformationContract>(frame).InformationType);
					Assert.Equal(new byte[] { 4 }, engine.Codec.ParseBody<BinaryInformationContract>(frame).Content);
					Assert.Equal("ann", frame.Header.UserID);
					bob.ReceiveTimeout = 300;
					Assert.Throws<System.IO.IOException>(() => bob.Receive());
				}
			}
		}

		[Fact]
		public void AnOwnerWhoseFramesWereDroppedIsAskedForAKeyFrame()
		{
			SOLTADEXInfoTypes types = new SOLTADEXInfoTypes();
			using (Engine engine = new Engine(null))
			using (LoopbackClient ann = engine.LogOn("ann"))
			using (Media.Devices.DeviceDetectionEngine recovery = new Media.Devices.DeviceDetectionEngine(engine, types, null))
			{
				recovery.RegisterDevice(MultimediaDeviceType.Desktop, "ann", "bob");
				Message request = ann.Receive();
				Assert.Equal(types.ForceIFrameNotify, engine.Codec.ParseBody<BinaryInformationContract>(request).InformationType);
				Assert.Equal(BitConverter.GetBytes(2), engine.Codec.ParseBody<BinaryInformationContract>(request).Content);
			}
		}

		private class Gateway : SOLTADEX.Server.ExDeviceInput.ICaptureDeviceGateway
		{
			public List<string> Requests = new List<string>();
			public event ESBasic.CbGeneric<string, SOLTADEX.Server.ExDeviceInput.DeviceParas> DeviceLogin;
			public event ESBasic.CbGeneric<string> DeviceLogout;
			public event ESBasic.CbGeneric<string, int, System.Drawing.Size, byte[]> CameraDataReceived;
			public event ESBasic.CbGeneric<string, List<byte[]>> MicDataReceived;
			public void RequestStartCamera(string deviceID) { this.Requests.Add("start camera " + deviceID); }
			public void RequestStopCamera(string deviceID) { this.Requests.Add("stop camera " + deviceID); }
			public void RequestStartMic(string deviceID) { this.Requests.Add("start mic " + deviceID); }
			public void RequestStopMic(string deviceID) { this.Requests.Add("stop mic " + deviceID); }
			public bool Invite(string deviceID) { return false; }
			public void Login(string id) { this.DeviceLogin(id, new SOLTADEX.Server.ExDeviceInput.DeviceParas { CameraVideoSize = new System.Drawing.Size(320, 240) }); }
			public void Frame(string id, int index) { this.CameraDataReceived(id, index, new System.Drawing.Size(320, 240), new byte[] { 9 }); }
			public void Mic(string id) { this.MicDataReceived(id, new List<byte[]> { new byte[] { 1 } }); }
		}

		private class Frames : Media.Devices.MediaSender
		{
			public List<string> Sent = new List<string>();
			public void SendVideoFrame(MultimediaDeviceType deviceType, string fromUserID, string toUserID, bool? first, byte[] frameDataBytes) { this.Sent.Add(deviceType + " " + fromUserID + ">" + toUserID + " " + first); }
			public void SendAudioFrame(string fromUserID, string toUserID, byte[] micInfoBytes) { this.Sent.Add("audio " + fromUserID + ">" + toUserID); }
		}

		[Fact]
		public void ACaptureDeviceCapturesWhileItHasSubscribersAndItsFramesReachThem()
		{
			SOLTADEXInfoTypes types = new SOLTADEXInfoTypes();
			Gateway gateway = new Gateway();
			Frames frames = new Frames();
			using (Engine engine = new Engine(null))
			{
				App.Devices.MediaDeviceHub hub = new App.Devices.MediaDeviceHub(types, engine.Users, gateway, null, frames);
				byte[] camera = Bytes(new DeviceTypeContract { MultimediaDeviceType = MultimediaDeviceType.Camera });
				Assert.Null(hub.ProcessQuery("ann", "cam1", types.Connect, camera));
				Assert.False(hub.IsUserOnline("cam1"));

				gateway.Login("cam1");
				Assert.True(hub.IsUserOnline("cam1"));
				ConnectResponseContract answer = PropertySerialization.Serializer.GetInstance().Deserialize<ConnectResponseContract>(hub.ProcessQuery("ann", "cam1", types.Connect, camera), 0);
				Assert.Equal(new System.Drawing.Size(320, 240), answer.VideoSize);
				hub.ProcessQuery("bob", "cam1", types.Connect, camera);
				gateway.Frame("cam1", 0);
				gateway.Frame("cam1", 1);
				Assert.Equal(new[] { "Camera cam1>ann True", "Camera cam1>bob True", "Camera cam1>ann False", "Camera cam1>bob False" }, frames.Sent);

				hub.ProcessInformation("ann", "cam1", types.Disconnect, camera);
				hub.ProcessInformation("bob", "cam1", types.Disconnect, camera);
				Assert.Equal(new[] { "start camera cam1", "stop camera cam1" }, gateway.Requests);

				hub.ProcessQuery("bob", "cam1", types.Connect, Bytes(new DeviceTypeContract { MultimediaDeviceType = MultimediaDeviceType.Microphone }));
				gateway.Mic("cam1");
				Assert.Equal("audio cam1>bob", frames.Sent[frames.Sent.Count - 1]);
			}
		}
	}
}
