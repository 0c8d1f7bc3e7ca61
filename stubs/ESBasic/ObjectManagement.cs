// Stand-in for the ESBasic library (not served by any registry): written from this tree's calls only.
using System;
using System.Collections.Generic;
using System.Threading;

namespace ESBasic.ObjectManagement
{
	/// <summary>
	/// A thread-safe bounded ring queue: when it is full, Enqueue drops the oldest item and raises ObjectBeDiscarded.
	/// </summary>
	public class CircleQueue<T>
	{
		private readonly T[] ring;
		private int head;
		private int count;
		private readonly object locker = new object();

		public event CbGeneric<T> ObjectBeDiscarded;

		public CircleQueue() : this(100)
		{
		}

		public CircleQueue(int size)
		{
			this.ring = new T[Math.Max(1, size)];
		}

		/// <summary>
		/// The capacity.
		/// </summary>
		public int Size
		{
			get { return this.ring.Length; }
		}

		public int Count
		{
			get
			{
				lock (this.locker)
				{
					return this.count;
				}
			}
		}

		public bool Full
		{
			get
			{
				lock (this.locker)
				{
					return this.count == this.ring.Length;
				}
			}
		}

		public void Enqueue(T item)
		{
			bool discarded = false;
			T old = default(T);
			lock (this.locker)
			{
				if (this.count == this.ring.Length)
				{
					old = this.ring[this.head];
					this.ring[this.head] = default(T);
					this.head = (this.head + 1) % this.ring.Length;
					this.count--;
					discarded = true;
				}
				this.ring[(this.head + this.count) % this.ring.Length] = item;
				this.count++;
			}
			if (discarded && this.ObjectBeDiscarded != null)
			{
				this.ObjectBeDiscarded(old);
			}
		}

		/// <summary>
		/// The oldest item, or the default value when the queue is empty.
		/// </summary>
		public T Dequeue()
		{
			T item;
			this.Dequeue(out item);
			return item;
		}

		public bool Dequeue(out T item)
		{
			lock (this.locker)
			{
				if (this.count == 0)
				{
					item = default(T);
					return false;
				}
				item = this.ring[this.head];
				this.ring[this.head] = default(T);
				this.head = (this.head + 1) % this.ring.Length;
				this.count--;
				return true;
			}
		}

		public void Clear()
		{
			lock (this.locker)
			{
				Array.Clear(this.ring, 0, this.ring.Length);
				this.head = 0;
				this.count = 0;
			}
		}

		/// <summary>
		/// The items from oldest to newest, left in the queue.
		/// </summary>
		public List<T> GetAll()
		{
			lock (this.locker)
			{
				List<T> list = new List<T>(this.count);
				for (int i = 0; i < this.count; i++)
				{
					list.Add(this.ring[(this.head + i) % this.ring.Length]);
				}
				return list;
			}
		}
	}

	/// <summary>
	/// A thread-safe queue of elements that takes them in batches and hands them out in blocks of a chosen size.
	/// </summary>
	public class BatchQueue<T>
	{
		private readonly Queue<T> queue = new Queue<T>();

		public int Count
		{
			get
			{
				lock (this.queue)
				{
					return this.queue.Count;
				}
			}
		}

		public void Enqueue(T[] batch)
		{
			if (batch == null)
			{
				return;
			}
			lock (this.queue)
			{
				foreach (T item in batch)
				{
					this.queue.Enqueue(item);
				}
			}
		}

		/// <summary>
		/// The next count elements, or null while fewer than count are queued.
		/// </summary>
		public T[] Dequeue(int count)
		{
			lock (this.queue)
			{
				if (count < 0 || this.queue.Count < count)
				{
					return null;
				}
				T[] result = new T[count];
				for (int i = 0; i < count; i++)
				{
					result[i] = this.queue.Dequeue();
				}
				return result;
			}
		}
	}

	/// <summary>
	/// Items in a ring: MoveNext steps to the next one, wrapping after the last.
	/// </summary>
	public class Circle<T>
	{
		private readonly List<T> items = new List<T>();
		private int index = -1;

		public void Append(T item)
		{
			this.items.Add(item);
		}

		public T Current
		{
			get { return this.index < 0 || this.index >= this.items.Count ? default(T) : this.items[this.index]; }
		}

		public void MoveNext()
		{
			if (this.items.Count == 0)
			{
				return;
			}
			this.index = (this.index + 1) % this.items.Count;
		}
	}

	public interface ICreator<T>
	{
		T Create();
	}

	/// <summary>
	/// Hands out increasing ints, the first one after the start value given.
	/// </summary>
	public class DefaultCreator : ICreator<int>
	{
		private int current;

		public DefaultCreator(int start)
		{
			this.current = start;
		}

		public int Create()
		{
			return Interlocked.Increment(ref this.current);
		}
	}

	/// <summary>
	/// Puts numbered objects back in order: Add yields an object when it is the next after the last one yielded
	/// (or the first after Reset), keeps a later one until its turn, and drops one that is not newer.
	/// </summary>
	public class ReorderCache<T> where T : class
	{
		private readonly Dictionary<int, T> waiting = new Dictionary<int, T>();

		/// <summary>
		/// The index of the last object yielded; null after Reset.
		/// </summary>
		public int? PreObjectIndex { get; private set; }

		public void Reset()
		{
			lock (this.waiting)
			{
				this.waiting.Clear();
				this.PreObjectIndex = null;
			}
		}

		public T Add(T obj, int index)
		{
			lock (this.waiting)
			{
				if (this.PreObjectIndex == null || index == this.PreObjectIndex.Value + 1)
				{
					this.PreObjectIndex = index;
					return obj;
				}
				if (index > this.PreObjectIndex.Value)
				{
					this.waiting[index] = obj;
				}
				return null;
			}
		}

		/// <summary>
		/// The waiting object next in order, or null.
		/// </summary>
		public T GetNext()
		{
			lock (this.waiting)
			{
				if (this.PreObjectIndex == null || !this.waiting.TryGetValue(this.PreObjectIndex.Value + 1, out T obj))
				{
					return null;
				}
				this.waiting.Remove(this.PreObjectIndex.Value + 1);
				this.PreObjectIndex = this.PreObjectIndex.Value + 1;
				return obj;
			}
		}
	}
}

namespace ESBasic.ObjectManagement.Managers
{
	public interface IObjectManager<TPKey, TObject>
	{
		int Count { get; }

		void Add(TPKey key, TObject obj);

		void Remove(TPKey key);

		void Clear();

		bool Contains(TPKey key);

		TObject Get(TPKey key);

		List<TObject> GetAll();

		List<TPKey> GetKeyList();
	}

	/// <summary>
	/// A thread-safe map (one lock); Add replaces an existing entry and Get gives the default value for an absent key.
	/// </summary>
	public class SafeDictionary<TKey, TValue>
	{
		protected readonly Dictionary<TKey, TValue> dict = new Dictionary<TKey, TValue>();
		protected readonly object locker = new object();

		public int Count
		{
			get
			{
				lock (this.locker)
				{
					return this.dict.Count;
				}
			}
		}

		public void Add(TKey key, TValue val)
		{
			lock (this.locker)
			{
				this.dict[key] = val;
			}
		}

		public void Remove(TKey key)
		{
			lock (this.locker)
			{
				this.dict.Remove(key);
			}
		}

		public void Clear()
		{
			lock (this.locker)
			{
				this.dict.Clear();
			}
		}

		public bool Contains(TKey key)
		{
			lock (this.locker)
			{
				return this.dict.ContainsKey(key);
			}
		}

		public TValue Get(TKey key)
		{
			lock (this.locker)
			{
				TValue val;
				this.dict.TryGetValue(key, out val);
				return val;
			}
		}

		public List<TValue> GetAll()
		{
			lock (this.locker)
			{
				return new List<TValue>(this.dict.Values);
			}
		}

		public List<TValue> GetAllReadonly()
		{
			return this.GetAll();
		}

		public List<TKey> GetKeyList()
		{
			lock (this.locker)
			{
				return new List<TKey>(this.dict.Keys);
			}
		}

		public Dictionary<TKey, TValue> ToDictionary()
		{
			lock (this.locker)
			{
				return new Dictionary<TKey, TValue>(this.dict);
			}
		}
	}

	/// <summary>
	/// The thread-safe object manager: the same map behind the IObjectManager interface.
	/// </summary>
	public class ObjectManager<TPKey, TObject> : SafeDictionary<TPKey, TObject>, IObjectManager<TPKey, TObject>
	{
		public TObject this[TPKey key]
		{
			get { return this.Get(key); }
		}

		public void RemoveByPredication(Predicate<TObject> predicate)
		{
			lock (this.locker)
			{
				List<TPKey> doomed = new List<TPKey>();
				foreach (KeyValuePair<TPKey, TObject> pair in this.dict)
				{
					if (predicate(pair.Value))
					{
						doomed.Add(pair.Key);
					}
				}
				foreach (TPKey key in doomed)
				{
					this.dict.Remove(key);
				}
			}
		}
	}

}
