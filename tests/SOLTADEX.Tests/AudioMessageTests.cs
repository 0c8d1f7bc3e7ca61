using System;
using System.Collections.Generic;
using System.Threading;
using ESBasic.Loggers;
using SOLTADEX.Passive.ShortMessages;
using Xunit;

namespace SOLTADEX.Tests
{
	// The audio engine is one per process (its manager and the device's frame handler are static), so
	// this runs after the parallel tests, never beside MediaTests' engine.
	[CollectionDefinition("Audio engine alone", DisableParallelization = true)]
	public class AudioEngineAlone
	{
	}

	// A recorded audio message played through the engine's mixer by the message controller's player.
	[Collection("Audio engine alone")]
	public class AudioMessageTests
	{
		// A message of 50 encoded 20 ms frames of a tone (as the engine's encoder gives them) plays whole
		// through the mixer, then the player and the message report it finished.
		[Fact]
		public void ARecordedMessagePlaysWholeThroughTheMixerAndThenReportsFinished()
		{
			Audio.Capture.AudioSessionManager.Create("ann", null, 8000, 1, new EmptyAgileLogger());
			try
			{
				AudioCapture2.AudioConstants engine = Audio.Capture.AudioSessionManager.Instance().Session();
				Codecs.AudioEncoder encoder = Audio.Codecs.AudioCodecFactory.CreateEncoder(8000, 1);
				List<byte[]> frames = new List<byte[]>();
				for (int f = 0; f < 50; f++)
				{
					byte[] pcm = new byte[320];
					for (int i = 0; i < 160; i++)
					{
						BitConverter.GetBytes((short)(8000 * Math.Sin(2 * Math.PI * 440 * (f * 160 + i) / 8000))).CopyTo(pcm, i * 2);
					}
					frames.Add(encoder.Encode(pcm));
				}
				AudioMessage message = new AudioMessage(1, "ann", frames.Count * 10, frames);
				AudioPlayback.MessagePlayer player = new AudioPlayback.MessagePlayer(Audio.Capture.AudioSessionManager.Instance());
				ManualResetEventSlim finished = new ManualResetEventSlim();
				bool messageFinished = false;
				message.PlayFinished += m => messageFinished = true;
				player.PlayFinished += m => finished.Set();

				player.Play(message);
				Assert.True(player.IsPlaying);
				int loud = 0;
				for (int pull = 0; pull < 200 && !finished.IsSet; pull++)
				{
					byte[] played = engine.PullEncodedPacket();
					short peak = 0;
					for (int i = 0; played != null && i + 1 < played.Length; i += 2)
					{
						peak = Math.Max(peak, Math.Abs(BitConverter.ToInt16(played, i)));
					}
					if (peak > 100)
					{
						loud++;
					}
				}

				Assert.True(finished.IsSet);
				Assert.True(messageFinished);
				Assert.False(player.IsPlaying);
				Assert.True(loud >= 40, "loud frames played: " + loud);
				player.Dispose();
			}
			finally
			{
				Audio.Capture.AudioSessionManager.Instance().Dispose();
			}
		}
	}
}
