using SOLTADEX;

namespace Media.Devices
{
	/// <summary>
	/// Sends one audio or video frame from its owner to one receiver; the capture-device hub hands the
	/// frames of external devices to it.
	/// </summary>
	internal interface MediaSender
	{
		void SendVideoFrame(MultimediaDeviceType deviceType, string fromUserID, string toUserID, bool? first, byte[] frameDataBytes);

		void SendAudioFrame(string fromUserID, string toUserID, byte[] micInfoBytes);
	}
}
