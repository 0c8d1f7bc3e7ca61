using SOLTADEX.Communication.Basic;

namespace EventFilters
{
	/// <summary>
	/// The filter an engine hands its dispatcher and its outbound channel; the tree only creates it
	/// and sets no rule on it, so it passes every message.
	/// </summary>
	internal class EventFilter : Messages.ChannelSelector
	{
		public Message PostFilter(Message message)
		{
			return message;
		}
	}
}
