/*
 * Handles meeting events by doing nothing: incoming information is discarded and every query goes
 * unanswered.
 */
using System.Runtime.CompilerServices;

namespace QueryHandlers
{
	class EmptyMeetingEvents:oFQsc2K3LO49ZkAPTJc.IMeetingEvents
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
 public void HandleInformation(string sourceUserID, int informationType, byte[] information)
        {
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
 public byte[] HandleQuery(string sourceUserID, int queryType, byte[] query)
        {
			// Callers get null here rather than an empty array.
			return null;
		}
	}
}
