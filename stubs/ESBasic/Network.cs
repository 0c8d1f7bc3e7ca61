// Stand-in for the ESBasic library (not served by any registry): written from this tree's calls only.
using System.Collections.Generic;

namespace ESBasic.Network.Video
{
	/// <summary>
	/// Puts numbered objects (frames) back in order. Add releases an object when it is the next after
	/// PreObjectIndex and holds a later one; GetNext releases held objects that have become next. Late or
	/// repeated indexes are dropped. When more than capacity objects are held, the gap is given up and
	/// the cache skips to the oldest held index. Indexes wrap around as shorts.
	/// </summary>
	public class ReorderCache<T>
	{
		private readonly Dictionary<short, T> held = new Dictionary<short, T>();
		private readonly int capacity;
		private readonly object locker = new object();

		public ReorderCache(int capacity = 16)
		{
			this.capacity = capacity;
		}

		/// <summary>
		/// The index of the last object released; null after Reset until the next Add.
		/// </summary>
		public short? PreObjectIndex { get; private set; }

		public T Add(T obj, short index)
		{
			lock (this.locker)
			{
				if (!this.PreObjectIndex.HasValue)
				{
					this.PreObjectIndex = index;
					return obj;
				}
				short distance = unchecked((short)(index - this.PreObjectIndex.Value));
				if (distance == 1)
				{
					this.PreObjectIndex = index;
					return obj;
				}
				if (distance <= 0)
				{
					return default(T);
				}
				this.held[index] = obj;
				if (this.held.Count > this.capacity)
				{
					short oldest = index;
					foreach (short key in this.held.Keys)
					{
						if (unchecked((short)(key - this.PreObjectIndex.Value)) < unchecked((short)(oldest - this.PreObjectIndex.Value)))
						{
							oldest = key;
						}
					}
					this.PreObjectIndex = unchecked((short)(oldest - 1));
				}
				return default(T);
			}
		}

		public T GetNext()
		{
			lock (this.locker)
			{
				if (!this.PreObjectIndex.HasValue)
				{
					return default(T);
				}
				short next = unchecked((short)(this.PreObjectIndex.Value + 1));
				T obj;
				if (!this.held.TryGetValue(next, out obj))
				{
					return default(T);
				}
				this.held.Remove(next);
				this.PreObjectIndex = next;
				return obj;
			}
		}

		public void Reset()
		{
			lock (this.locker)
			{
				this.held.Clear();
				this.PreObjectIndex = null;
			}
		}
	}
}
