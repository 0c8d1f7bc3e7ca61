/*
 * Stores items of reference type T in a fixed-size array addressed by ever-growing ulong indexes,
 * each mapped to a slot as (index - _baseIndex) modulo the array length, while _firstIndex and
 * _lastIndex bound the readable window. Store writes under _syncRoot and extends _lastIndex, and
 * lookups check the window and treat a null slot as absent. Eviction handlers are kept in a
 * multicast delegate that is updated without locks.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Buffering
{
	internal class RingBuffer<T> where T : class
	{
		private object _syncRoot;

		private T[] _items;

		private int _position;

		private ulong _baseIndex;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private ESBasic.CbGeneric _evicted;

		private ulong _firstIndex;

		private ulong _lastIndex;

		
		

			/// <summary>
			/// Combines the handler into _evicted with a compare-exchange loop, retrying whenever
			/// another thread replaced the delegate between the read and the exchange.
			/// </summary>
			public void AddEvicted(ESBasic.CbGeneric handler)
		{
			ESBasic.CbGeneric current = _evicted;
			ESBasic.CbGeneric previous;
			do
			{
				previous = current;
				ESBasic.CbGeneric combined = (ESBasic.CbGeneric)Delegate.Combine(previous, handler);
				current = Interlocked.CompareExchange(ref _evicted, combined, previous);
			}
			while (current != previous);
		}

		
		

			public void RemoveEvicted(ESBasic.CbGeneric handler)
		{
			ESBasic.CbGeneric current = _evicted;
			ESBasic.CbGeneric previous;
			do
			{
				previous = current;
				ESBasic.CbGeneric remaining = (ESBasic.CbGeneric)Delegate.Remove(previous, handler);
				current = Interlocked.CompareExchange(ref _evicted, remaining, previous);
			}
			while (current != previous);
		}

		
		

			public ulong GetFirstIndex()
		{
			return _firstIndex;
		}

		
		

			public ulong GetLastIndex()
		{
			return _lastIndex;
		}

		
		

			/// <summary>
			/// True when the window span reaches capacity minus one minus count; e.g. with 10
			/// slots, first 0 and last 5, count 3 gives 5 &gt;= 6, so room remains, while count 4
			/// gives 5 &gt;= 5 and reports no room.
			/// </summary>
			public bool LacksRoomFor(int count)
		{
			return (int)(_lastIndex - _firstIndex) >= _items.Length - 1 - count;
		}

		
		

			public long GetCapacity()
		{
			return _items.Length;
		}

		
		

			public int CountItems()
		{
			int count = 0;
			for (ulong index = _firstIndex; index <= _lastIndex; index++)
			{
				// With _baseIndex 100 and 8 slots, index 110 maps to slot 2.
				ulong slot = (index - _baseIndex) % (ulong)_items.Length;
				if (_items[slot] != null)
				{
					count++;
				}
			}
			return count;
		}

		
		

			public void Store(ulong index, T item)
		{
			lock (_syncRoot)
			{
				ulong d = (index - _baseIndex) % (ulong)_items.Length;
				_items[d] = item;
				if (index > _lastIndex)
				{
					_lastIndex = index;
				}
			}
		}

		
		

			private void SkipEmptySlots()
		{
			while (_firstIndex <= _lastIndex && _items[_position] == null)
			{
				_position = (_position + 1) % _items.Length;
				_firstIndex++;
			}
		}

		
		

			public T GetItem(ulong index)
		{
			if (index > _lastIndex || index < _firstIndex)
			{
				return null;
			}
			ulong b = (index - _baseIndex) % (ulong)_items.Length;
			return _items[b];
		}

		
		

			public bool ContainsIndex(ulong index)
		{
			if (index > _lastIndex || index < _firstIndex)
			{
				return false;
			}
			ulong slot = (index - _baseIndex) % (ulong)_items.Length;
			return _items[slot] != null;
		}

		
		

			public T GetCurrent()
		{
			return _items[_position];
		}
	}
}
