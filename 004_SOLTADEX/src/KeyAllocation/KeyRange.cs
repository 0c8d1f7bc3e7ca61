using System.Collections.Generic;

namespace KeyAllocation
{
	/// <summary>
	/// A range of message-type keys: what KeyAllocator checks for overlaps and whose push keys it registers.
	/// </summary>
	public interface KeyRange
	{
		int StartKey { get; }

		int MaxKeyValue { get; }

		IList<int> PushKeyList { get; }
	}
}
