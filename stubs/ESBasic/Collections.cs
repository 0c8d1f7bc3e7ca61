// Stand-in for the ESBasic library (not served by any registry): written from this tree's calls only.
using System;
using System.Collections.Generic;

namespace ESBasic.Collections
{
	/// <summary>
	/// A thread-safe set kept in ascending order; items are placed by binary search and appear once.
	/// </summary>
	public class SortedArray<T>
	{
		private readonly List<T> items = new List<T>();
		private readonly IComparer<T> comparer = Comparer<T>.Default;
		private readonly object locker = new object();

		public SortedArray()
		{
		}

		public SortedArray(IEnumerable<T> collection)
		{
			this.Add(collection);
		}

		public int Count
		{
			get
			{
				lock (this.locker)
				{
					return this.items.Count;
				}
			}
		}

		public void Add(T item)
		{
			lock (this.locker)
			{
				int index = this.items.BinarySearch(item, this.comparer);
				if (index < 0)
				{
					this.items.Insert(~index, item);
				}
			}
		}

		public void Add(IEnumerable<T> collection)
		{
			if (collection == null)
			{
				return;
			}
			foreach (T item in collection)
			{
				this.Add(item);
			}
		}

		public void Remove(T item)
		{
			lock (this.locker)
			{
				int index = this.items.BinarySearch(item, this.comparer);
				if (index >= 0)
				{
					this.items.RemoveAt(index);
				}
			}
		}

		public bool Contains(T item)
		{
			lock (this.locker)
			{
				return this.items.BinarySearch(item, this.comparer) >= 0;
			}
		}

		public void Clear()
		{
			lock (this.locker)
			{
				this.items.Clear();
			}
		}

		/// <summary>
		/// A copy of the items in order.
		/// </summary>
		public List<T> GetAll()
		{
			lock (this.locker)
			{
				return new List<T>(this.items);
			}
		}

		/// <summary>
		/// A snapshot of the items in order, for reading only.
		/// </summary>
		public List<T> GetAllReadonly()
		{
			return this.GetAll();
		}
	}

	/// <summary>
	/// A thread-safe map whose keys are kept in ascending order (binary search over the key list).
	/// </summary>
	public class SortedArray<TKey, TVal>
	{
		private readonly List<TKey> keys = new List<TKey>();
		private readonly List<TVal> values = new List<TVal>();
		private readonly IComparer<TKey> comparer = Comparer<TKey>.Default;
		private readonly object locker = new object();

		public int Count
		{
			get
			{
				lock (this.locker)
				{
					return this.keys.Count;
				}
			}
		}

		public TVal this[TKey key]
		{
			get { return this.Get(key); }
		}

		/// <summary>
		/// Adds a new key; a key already present throws.
		/// </summary>
		public void Add(TKey key, TVal val)
		{
			lock (this.locker)
			{
				int index = this.keys.BinarySearch(key, this.comparer);
				if (index >= 0)
				{
					throw new ArgumentException("The key is already present: " + key);
				}
				this.keys.Insert(~index, key);
				this.values.Insert(~index, val);
			}
		}

		/// <summary>
		/// Adds the key when it is absent; an entry already present is kept.
		/// </summary>
		public void AddSafely(TKey key, TVal val)
		{
			lock (this.locker)
			{
				int index = this.keys.BinarySearch(key, this.comparer);
				if (index < 0)
				{
					this.keys.Insert(~index, key);
					this.values.Insert(~index, val);
				}
			}
		}

		public bool ContainsKey(TKey key)
		{
			lock (this.locker)
			{
				return this.keys.BinarySearch(key, this.comparer) >= 0;
			}
		}

		/// <summary>
		/// The value of the key, or the default value when the key is absent.
		/// </summary>
		public TVal Get(TKey key)
		{
			TVal val;
			this.TryGet(key, out val);
			return val;
		}

		public bool TryGet(TKey key, out TVal val)
		{
			lock (this.locker)
			{
				int index = this.keys.BinarySearch(key, this.comparer);
				if (index < 0)
				{
					val = default(TVal);
					return false;
				}
				val = this.values[index];
				return true;
			}
		}

		public void RemoveByKey(TKey key)
		{
			lock (this.locker)
			{
				int index = this.keys.BinarySearch(key, this.comparer);
				if (index >= 0)
				{
					this.keys.RemoveAt(index);
					this.values.RemoveAt(index);
				}
			}
		}

		public void Remove(TKey key)
		{
			this.RemoveByKey(key);
		}

		public void Clear()
		{
			lock (this.locker)
			{
				this.keys.Clear();
				this.values.Clear();
			}
		}

		public List<TKey> GetAllKeyList()
		{
			lock (this.locker)
			{
				return new List<TKey>(this.keys);
			}
		}

		public List<TVal> GetAllValueList()
		{
			lock (this.locker)
			{
				return new List<TVal>(this.values);
			}
		}
	}

	/// <summary>
	/// A closed range of int keys, from min to max.
	/// </summary>
	public class KeyScope
	{
		public KeyScope(int min, int max)
		{
			this.Min = Math.Min(min, max);
			this.Max = Math.Max(min, max);
		}

		public int Min { get; private set; }

		public int Max { get; private set; }

		/// <summary>
		/// True when the two ranges share at least one key.
		/// </summary>
		public bool Intersect(KeyScope other)
		{
			return other != null && this.Min <= other.Max && other.Min <= this.Max;
		}
	}

	/// <summary>
	/// A thread-safe set of separate int keys.
	/// </summary>
	public class DispersiveKeyScope
	{
		private readonly HashSet<int> keys = new HashSet<int>();

		public void Add(int key)
		{
			lock (this.keys)
			{
				this.keys.Add(key);
			}
		}

		public bool Contains(int key)
		{
			lock (this.keys)
			{
				return this.keys.Contains(key);
			}
		}
	}
}
