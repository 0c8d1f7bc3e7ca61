using System;
using SpectrumAnalysis;
using Xunit;

namespace SOLTADEX.Tests
{
	// The microphone level shown per member in the video grid comes from DecibelMeter.
	public class AudioLevelTests
	{
		private static byte[] Tone(int amplitude, int samples = 160)
		{
			byte[] frame = new byte[samples * 2];
			for (int i = 0; i < samples; i++)
			{
				short v = (short)(amplitude * Math.Sin(2 * Math.PI * 440 * i / 8000.0));
				BitConverter.GetBytes(v).CopyTo(frame, i * 2);
			}
			return frame;
		}

		[Fact]
		public void SilenceIsZeroAndALouderToneReadsHigher()
		{
			Assert.Equal(0, DecibelMeter.ComputeAverageLevel(new byte[320]));
			Assert.Equal(0, DecibelMeter.ComputeAverageLevel(null));
			int quiet = DecibelMeter.ComputeAverageLevel(Tone(300));
			int loud = DecibelMeter.ComputeAverageLevel(Tone(20000));
			Assert.True(quiet > 0);
			Assert.True(loud > quiet);
		}
	}
}
