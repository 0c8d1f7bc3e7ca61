using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using System.Threading;
using GALREDEX.ClientLinux;
using SOLTADEX.Contracts;
using SOLTADEX.Passive;
using SOLTADEX.Passive.MultiChat;
using Xunit;

namespace SOLTADEX.Tests
{
	// A member's camera and microphone seen and heard by another member: two managers logged on to the loopback
	// server (the product's token in test code alone), the native stand-in's camera (a moving test pattern) and
	// microphone (a tone), and the members' tiles as 008's VideoPanel sets them up.
	[Collection("Client app")]
	public class MediaDeviceTests
	{
		// bob views ann. The audio engine is the process's one, which both managers share: bob logs on first, so
		// the engine's own user (the speaker's listener) is bob and only ann's audio that reaches bob's
		// microphone connector is mixed under her name; ann is the factory's manager, as a client's own is.
		internal sealed class Members : IDisposable
		{
			public LoopbackEngine Server = LoopbackEngine.Conference();
			private ProductToken token = new ProductToken();
			public IMultimediaManager Bob;
			public IMultimediaManager Ann;
			public IChatUnit AnnAtBob;
			public VideoPanel AnnsOwnTile;

			public Members(Action<IMultimediaManager> settings = null)
			{
				// As 008's login window sets it (the engine reports voices only when it mixes the loudest ones).
				MultimediaManagerFactory.GetSingleton().Advanced.AudioMixedStrategy = AudioMixedStrategy.TwoChannelsMix;
				this.Bob = ManagerTests.LogOn(this.Server, "bob", settings);
				this.Ann = ManagerTests.LogOn(this.Server, "ann", settings);
				// ann's own tile connects her camera to herself, as MultiVideoChatContainer sets it up.
				this.AnnsOwnTile = Tile(this.Ann, this.Ann.ChatGroupEntrance.CreateChatUnit("ann"), true);
				this.Ann.ChatGroupEntrance.Join(ChatType.MultiChat, "R001");
				this.AnnAtBob = this.Bob.ChatGroupEntrance.Join(ChatType.MultiChat, "R001").GetMember("ann");
			}

			public void Dispose()
			{
				this.Ann.Dispose();
				this.Bob.Dispose();
				this.token.Dispose();
				this.Server.Dispose();
			}
		}

		// A tile as MultiVideoChatContainer makes one. Its connectors belong to the given manager: the client has
		// one, which the connectors find as the factory's; here two share the process.
		internal static VideoPanel Tile(IMultimediaManager manager, IChatUnit unit, bool myself)
		{
			unit.DynamicCameraConnector.SetMultimediaManager(manager);
			unit.MicrophoneConnector.SetMultimediaManager(manager);
			VideoPanel panel = new VideoPanel();
			panel.Initialize(unit, myself);
			return panel;
		}

		internal static T Take<T>(BlockingCollection<T> items, string what)
		{
			T item;
			Assert.True(items.TryTake(out item, 5000), what);
			return item;
		}

		// ann's camera frames, encoded by her camera owner, relayed by the server and decoded by bob's tile of her:
		// at her camera's size, and moving (the pattern changes from frame to frame).
		[Fact]
		public void AMembersCameraReachesTheOthersTileAtTheOwnersSize()
		{
			using (Members members = new Members(ann => ann.CameraVideoSize = new Size(320, 240)))
			{
				BlockingCollection<string> connected = new BlockingCollection<string>();
				members.Ann.DeviceConnected += (user, type) => connected.Add(user + " " + type);
				BlockingCollection<ConnectResult> ended = new BlockingCollection<ConnectResult>();
				members.AnnAtBob.DynamicCameraConnector.ConnectEnded += (owner, result) => ended.Add(result);
				BlockingCollection<byte[]> frames = new BlockingCollection<byte[]>();
				members.AnnAtBob.DynamicCameraConnector.NewFrameReceived += (owner, frame) => frames.Add(frame);

				VideoPanel tile = Tile(members.Bob, members.AnnAtBob, false);

				Assert.Equal(ConnectResult.Succeed, Take(ended, "no ConnectEnded"));
				Assert.True(members.AnnAtBob.DynamicCameraConnector.Connected);
				Assert.True(SpinWait.SpinUntil(() => connected.Contains("bob Camera") && connected.Contains("bob Microphone"), 5000), string.Join(", ", connected));
				byte[] first = Take(frames, "no frame");
				byte[] later = first;
				for (int i = 0; i < 10 && later.SequenceEqual(first); i++)
				{
					later = Take(frames, "no later frame");
				}
				Assert.Equal(new Size(320, 240), members.AnnAtBob.DynamicCameraConnector.VideoSize);
				Assert.Equal(320 * 240 * 4, first.Length);
				Assert.Equal("320*240", tile.FindPresenterByName<CPF.Controls.TextBlock>("videoSizeShow").Text);
				Assert.False(later.SequenceEqual(first), "the picture does not move");
			}
		}

		// bob's tile of ann, whose camera is off, counts no live video when it connects (MultiVideoChatContainer
		// places tiles by that count); ann's own tile, whose microphone is never connected, shows it on or off.
		[Fact]
		public void ATileCountsNoLiveVideoForACameraThatIsOffAndTheOwnTileShowsItsMicrophoneOn()
		{
			using (Members members = new Members(member => member.OutputVideo = false))
			{
				members.AnnAtBob.DynamicCameraConnector.SetMultimediaManager(members.Bob);
				members.AnnAtBob.MicrophoneConnector.SetMultimediaManager(members.Bob);
				VideoPanel tile = new VideoPanel();
				BlockingCollection<int> counts = new BlockingCollection<int>();
				tile.VideoByCount += count => counts.Add(count);
				tile.Initialize(members.AnnAtBob, false);
				Assert.Equal(0, Take(counts, "no count on connect"));
				Assert.False(members.AnnAtBob.DynamicCameraConnector.OwnerOutput);

				members.AnnsOwnTile.ShowMicState("ann", true);
				Assert.Equal("主人麦克风开启", members.AnnsOwnTile.FindPresenterByName<CPF.Controls.Picture>("pictureBox_Mic").ToolTip);
			}
		}

		// ann's microphone (the stand-in's tone) reaches bob's tile of her and is mixed into what his speaker
		// plays under her name, while she outputs audio; once she stops, her voice is gone from his speaker.
		[Fact]
		public void AMembersMicrophoneIsHeardByTheOtherWhileSheOutputsAudio()
		{
			using (Members members = new Members())
			{
				int[] heard = new int[2];
				int phase = 0;
				members.Bob.SpeakerVoiceNotified += voices =>
				{
					if (voices.Any(v => v.UserID == "ann" && v.Decibel > 0))
					{
						Interlocked.Increment(ref heard[phase]);
					}
				};
				BlockingCollection<bool> ownerOutput = new BlockingCollection<bool>();
				members.AnnAtBob.MicrophoneConnector.OwnerOutputChanged += owner => ownerOutput.Add(members.AnnAtBob.MicrophoneConnector.OwnerOutput);

				Tile(members.Bob, members.AnnAtBob, false);
				Assert.True(SpinWait.SpinUntil(() => heard[0] >= 2, 8000), "ann not heard");

				members.Ann.OutputAudio = false;
				Assert.False(Take(ownerOutput, "bob's tile not told"));
				Thread.Sleep(1000);
				phase = 1;
				Thread.Sleep(1500);
				Assert.Equal(0, heard[1]);
			}
		}

		// ann switching her camera off tells bob's tile (her output is off) and her frames stop, while the
		// connection stays; ann leaving the room closes her unit at bob's, which disconnects his connector and
		// shows why on his tile.
		[Fact]
		public void TheOwnerSwitchingHerCameraOffOrLeavingReachesTheViewer()
		{
			using (Members members = new Members())
			{
				BlockingCollection<byte[]> frames = new BlockingCollection<byte[]>();
				members.AnnAtBob.DynamicCameraConnector.NewFrameReceived += (owner, frame) => frames.Add(frame);
				BlockingCollection<bool> ownerOutput = new BlockingCollection<bool>();
				members.AnnAtBob.DynamicCameraConnector.OwnerOutputChanged += owner => ownerOutput.Add(members.AnnAtBob.DynamicCameraConnector.OwnerOutput);
				BlockingCollection<ConnectorDisconnectedType> disconnected = new BlockingCollection<ConnectorDisconnectedType>();
				members.AnnAtBob.DynamicCameraConnector.Disconnected += (owner, type) => disconnected.Add(type);
				VideoPanel tile = Tile(members.Bob, members.AnnAtBob, false);
				Take(frames, "no frame");

				members.Ann.OutputVideo = false;
				Assert.False(Take(ownerOutput, "bob's tile not told"));
				Thread.Sleep(500);
				while (frames.TryTake(out _)) { }
				Thread.Sleep(1000);
				Assert.Empty(frames);
				Assert.True(members.AnnAtBob.DynamicCameraConnector.Connected);

				members.Ann.Dispose();
				Assert.Equal(ConnectorDisconnectedType.GuestActiveDisconnect, Take(disconnected, "bob's connector not disconnected"));
				Assert.False(members.AnnAtBob.DynamicCameraConnector.Connected);
				Assert.Equal("GuestActiveDisconnect", tile.FindPresenterByName<CPF.Controls.TextBlock>("disConnectReason").Text);
			}
		}

		// Through 005's camera connector: a connect to a member who is not online ends TargetUserOffline; one to
		// ann, whose camera index names no camera, succeeds with an empty video size (her capturer found no camera
		// before her camera owner listened for its error) and brings no frame.
		[Fact]
		public void AConnectToAMemberNotOnlineOrToACameraThatIsNotThere()
		{
			using (Members members = new Members(ann => ann.CameraDeviceIndex = 7))
			{
				SOLTADEX.Cpf.CameraConnector connector = new SOLTADEX.Cpf.CameraConnector();
				CPF.Controls.Window window = new CPF.Controls.Window();
				window.Children.Add(connector);
				window.Show();
				connector.Core.SetMultimediaManager(members.Bob);
				BlockingCollection<string> ended = new BlockingCollection<string>();
				connector.ConnectEnded += (owner, result) => ended.Add(owner + " " + result);
				int frames = 0;
				connector.Core.NewFrameReceived += (owner, frame) => Interlocked.Increment(ref frames);
				try
				{
					connector.BeginConnect("carl");
					Assert.Equal("carl TargetUserOffline", Take(ended, "no ConnectEnded"));
					Assert.False(connector.Connected);

					connector.BeginConnect("ann");
					Assert.Equal("ann Succeed", Take(ended, "no ConnectEnded for ann"));
					Assert.True(connector.Connected);
					Assert.Equal(Size.Empty, connector.Core.VideoSize);
					Thread.Sleep(1000);
					Assert.Equal(0, frames);
				}
				finally
				{
					window.Close();
				}
			}
		}
	}
}
