using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using SOLTADEX.Passive;
using SOLTADEX.Passive.ShortMessages;
using Xunit;

namespace SOLTADEX.Tests
{
	// Audio messages through the managers' audio-message controllers, between two members logged on to the
	// loopback server.
	[Collection("Client app")]
	public class AudioMessageTests
	{
		// ann records a message from her microphone (the stand-in's tone) and sends it to bob, who receives it
		// whole and plays it through his speaker: the message's frames come out loud, then the player and the
		// message report it finished.
		[Fact]
		public void AMessageRecordedByOneMemberIsReceivedWholeAndPlayedByTheOther()
		{
			using (MediaDeviceTests.Members members = new MediaDeviceTests.Members())
			{
				IAudioMessageController annMessages = members.Ann.AudioMessageController;
				IAudioMessageController bobMessages = members.Bob.AudioMessageController;
				BlockingCollection<AudioMessage> received = new BlockingCollection<AudioMessage>();
				bobMessages.AudioMessageReceived += received.Add;

				annMessages.Initialize();
				annMessages.StartCapture();
				Thread.Sleep(1000);
				AudioMessage message = annMessages.StopCapture();
				Assert.Equal("ann", message.CreatorID);
				Assert.InRange(message.AudioList.Count, 30, 60);
				annMessages.Send(message, "bob");

				AudioMessage got = MediaDeviceTests.Take(received, "nothing reached bob");
				Assert.Equal(new object[] { message.ID, "ann", message.SpanInMSecs }, new object[] { got.ID, got.CreatorID, got.SpanInMSecs });
				Assert.Equal(message.AudioList, got.AudioList);

				int loud = 0;
				members.Bob.AudioPlayed += frame =>
				{
					short peak = 0;
					for (int i = 0; i + 1 < frame.Length; i += 2)
					{
						peak = Math.Max(peak, Math.Abs(BitConverter.ToInt16(frame, i)));
					}
					if (peak > 100)
					{
						Interlocked.Increment(ref loud);
					}
				};
				ManualResetEventSlim finished = new ManualResetEventSlim();
				bool messageFinished = false;
				got.PlayFinished += m => messageFinished = true;
				bobMessages.Initialize();
				bobMessages.AudioMessagePlayer.PlayFinished += m => finished.Set();
				bobMessages.AudioMessagePlayer.Play(got);

				Assert.True(finished.Wait(5000), "not finished");
				Assert.True(messageFinished);
				Assert.False(bobMessages.AudioMessagePlayer.IsPlaying);
				Assert.True(loud >= got.AudioList.Count * 4 / 5, "loud frames played: " + loud + " of " + got.AudioList.Count);
			}
		}
	}
}
