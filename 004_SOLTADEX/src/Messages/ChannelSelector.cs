using SOLTADEX.Communication.Basic;

namespace Messages
{
	/// <summary>
	/// Sees each message a client sends: returns it (or a replacement) to send, or null to drop it.
	/// </summary>
	internal interface ChannelSelector
	{
		Message PostFilter(Message message);
	}
}
