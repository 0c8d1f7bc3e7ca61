/*
 * Gathers strings for batch hand-off under one lock, skipping any string already pending or in the
 * most recently flushed batch; ClearAll empties both, so every string may be added again.
 */
using System;
using System.Runtime.CompilerServices;

namespace StringTracking
{
	internal class PendingStringSet
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddIfAbsent(string a, string b)
		{
			lock (this.syncLock)
			{
				if (this.pending.Contains(a) || this.lastFlushed.Contains(a))
				{
					return;
				}
				this.pending.Add(a);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string[] FlushToArray()
		{
			lock (this.syncLock)
			{
				string[] array = this.pending.ToArray();
				// The flushed batch becomes the duplicate filter, so strings flushed two rounds
				// ago can be queued again.
				this.lastFlushed = this.pending;
				this.pending = new System.Collections.Generic.List<string>();
				return array;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ClearAll()
		{
			lock (this.syncLock)
			{
				this.lastFlushed.Clear();
				this.pending.Clear();
			}
		}

		private System.Collections.Generic.List<string> pending;

		private System.Collections.Generic.List<string> lastFlushed;

		private object syncLock;
	}
}
