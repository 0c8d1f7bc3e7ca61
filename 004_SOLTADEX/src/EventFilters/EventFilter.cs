namespace EventFilters
{
	/// <summary>
	/// The filter an engine hands its dispatcher and its outbound channel; the tree only creates it
	/// and sets no rule on it, so it holds nothing.
	/// </summary>
	internal class EventFilter
	{
	}
}
