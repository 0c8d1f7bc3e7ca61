namespace SOLTADEX.Passive.Core
{
	/// <summary>
	/// Where the audio device's frames go: each captured microphone frame is pushed in, and each frame the
	/// speaker plays is pulled out (null when there is none).
	/// </summary>
	internal interface IAudioBufferSink
	{
		void PushRawAudio(byte[] rawAudioFrame);

		byte[] PullEncodedPacket();
	}
}
