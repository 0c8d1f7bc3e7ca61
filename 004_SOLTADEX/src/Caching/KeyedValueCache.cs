/*
 * Keeps named groups of string values, each group stored as a SortedArray in a SafeDictionary and
 * created on first add. All changes to group contents run under syncLock. Subscribers are notified
 * through three delegate fields after the lock is released. RemoveFromAllGroups reuses RemoveValue
 * for each group that holds the value, so each such removal raises its own value-removed
 * notification before the final batch notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESBasic.Collections;
using ESBasic.ObjectManagement;
using ESBasic;

namespace Caching
{
	internal class KeyedValueCache : KNEAO2PlIfykqvaco9O.ActionChannel
	{
		/// <summary>
		/// Guards every read-modify step on the group contents in AddValue, RemoveValue and
		/// RemoveFromAllGroups.
		/// </summary>
		private object syncLock;

		private ESBasic.ObjectManagement.Managers.SafeDictionary<string, ESBasic.Collections.SortedArray<string>> groups;

		private ESBasic.CbGeneric<string, string> valueAdded;

		private ESBasic.CbGeneric<string, string> valueRemoved;

		private ESBasic.CbGeneric<string, System.Collections.Generic.List<string>> groupRemoved;

		public void AddValueAddedHandler(ESBasic.CbGeneric<string, string> handler)
		{
			// Lock-free subscribe. CompareExchange stores the combined delegate only if the field
			// still holds the snapshot. If another thread changed it first, the loop retries with
			// that newer value, so concurrent subscriptions are not lost.
			ESBasic.CbGeneric<string, string> current = valueAdded;
			ESBasic.CbGeneric<string, string> expected;
			do
			{
				expected = current;
				ESBasic.CbGeneric<string, string> combined = (ESBasic.CbGeneric<string, string>)System.Delegate.Combine(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref valueAdded, combined, expected);
			}
			while ((object)current != (object)expected);
		}

		public void RemoveValueAddedHandler(ESBasic.CbGeneric<string, string> handler)
		{
			// Same retry loop as subscribing, but uses Delegate.Remove. Removing a handler that
			// was never added leaves the list unchanged.
			ESBasic.CbGeneric<string, string> current = valueAdded;
			ESBasic.CbGeneric<string, string> expected;
			do
			{
				expected = current;
				ESBasic.CbGeneric<string, string> remaining = (ESBasic.CbGeneric<string, string>)System.Delegate.Remove(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref valueAdded, remaining, expected);
			}
			while ((object)current != (object)expected);
		}

		public void AddValueRemovedHandler(ESBasic.CbGeneric<string, string> handler)
		{
			ESBasic.CbGeneric<string, string> current = valueRemoved;
			ESBasic.CbGeneric<string, string> expected;
			do
			{
				expected = current;
				ESBasic.CbGeneric<string, string> combined = (ESBasic.CbGeneric<string, string>)System.Delegate.Combine(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref valueRemoved, combined, expected);
			}
			while ((object)current != (object)expected);
		}

		public void RemoveValueRemovedHandler(ESBasic.CbGeneric<string, string> handler)
		{
			ESBasic.CbGeneric<string, string> current = valueRemoved;
			ESBasic.CbGeneric<string, string> expected;
			do
			{
				expected = current;
				ESBasic.CbGeneric<string, string> remaining = (ESBasic.CbGeneric<string, string>)System.Delegate.Remove(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref valueRemoved, remaining, expected);
			}
			while ((object)current != (object)expected);
		}

		public void AddGroupRemovedHandler(ESBasic.CbGeneric<string, System.Collections.Generic.List<string>> handler)
		{
			ESBasic.CbGeneric<string, System.Collections.Generic.List<string>> current = groupRemoved;
			ESBasic.CbGeneric<string, System.Collections.Generic.List<string>> expected;
			do
			{
				expected = current;
				ESBasic.CbGeneric<string, System.Collections.Generic.List<string>> combined = (ESBasic.CbGeneric<string, System.Collections.Generic.List<string>>)System.Delegate.Combine(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref groupRemoved, combined, expected);
			}
			while ((object)current != (object)expected);
		}

		public void RemoveGroupRemovedHandler(ESBasic.CbGeneric<string, System.Collections.Generic.List<string>> handler)
		{
			ESBasic.CbGeneric<string, System.Collections.Generic.List<string>> current = groupRemoved;
			ESBasic.CbGeneric<string, System.Collections.Generic.List<string>> expected;
			do
			{
				expected = current;
				ESBasic.CbGeneric<string, System.Collections.Generic.List<string>> remaining = (ESBasic.CbGeneric<string, System.Collections.Generic.List<string>>)System.Delegate.Remove(expected, handler);
				current = System.Threading.Interlocked.CompareExchange(ref groupRemoved, remaining, expected);
			}
			while ((object)current != (object)expected);
		}

		/// <summary>
		/// A missing group is created empty on the first value. The notification is raised after
		/// the lock is released, so handlers never run while holding syncLock.
		/// </summary>
		public void AddValue(string groupKey, string value)
		{
			lock (syncLock)
			{
				ESBasic.Collections.SortedArray<string> values = groups.Get(groupKey);
				if (values == null)
				{
					groups.Add(groupKey, new ESBasic.Collections.SortedArray<string>());
					values = groups.Get(groupKey);
				}
				values.Add(value);
			}
			if (valueAdded != null)
			{
				valueAdded(groupKey, value);
			}
		}

		/// <summary>
		/// Removes the whole group entry. It takes no lock and raises no notification.
		/// </summary>
		public void RemoveGroup(string owner, string groupKey)
		{
			{
				groups.Remove(groupKey);
			}
		}

		/// <summary>
		/// An unknown group returns from inside the try. The finally still releases the lock, and
		/// no notification fires. Remove's result is not checked, so the notification fires
		/// whenever the group exists.
		/// </summary>
		public void RemoveValue(string groupKey, string value)
		{
			{
				object lock_object = syncLock;
				bool lock_taken = false;
				try
				{
					// The lock_taken flag ensures Exit runs only if Enter actually acquired the
					// lock.
					System.Threading.Monitor.Enter(syncLock, ref lock_taken);
					ESBasic.Collections.SortedArray<string> values = groups.Get(groupKey);
					if (values == null)
					{
						return;
					}
					values.Remove(value);
				}
				finally
				{
					if (lock_taken)
					{
						System.Threading.Monitor.Exit(lock_object);
					}
				}
				if (valueRemoved != null)
				{
					valueRemoved(groupKey, value);
				}
			}
		}

		/// <summary>
		/// For each group containing the value, that group's full member list is gathered before
		/// the value is removed. For example, with groups A={x,y} and B={x,z}, removing x gathers
		/// the lists {x,y} and {x,z}. The gathered values then go to groupRemoved together with x.
		/// </summary>
		public void RemoveFromAllGroups(string value)
		{
			ESBasic.Collections.SortedArray<string> related = new ESBasic.Collections.SortedArray<string>();
			lock (syncLock)
			{
				foreach (string groupKey in groups.GetKeyList())
				{
					ESBasic.Collections.SortedArray<string> values = groups.Get(groupKey);
					if (values == null)
					{
						continue;
					}
					if (values.Contains(value))
					{
						related.Add(values.GetAll());
						// The Monitor lock is reentrant, so RemoveValue can take syncLock again
						// here. Its value-removed notification therefore runs while this outer
						// lock is still held.
						RemoveValue(groupKey, value);
					}
				}
			}
			if (groupRemoved != null)
			{
				groupRemoved(value, related.GetAll());
			}
		}

		/// <summary>
		/// Returns every member of every group that contains the value, including the value itself.
		/// This method reads the groups without taking syncLock.
		/// </summary>
		public System.Collections.Generic.List<string> GetRelatedValues(string value)
		{
			ESBasic.Collections.SortedArray<string> related = new ESBasic.Collections.SortedArray<string>();
			foreach (ESBasic.Collections.SortedArray<string> values in groups.GetAll())
			{
				if (values.Contains(value))
				{
					related.Add(values.GetAll());
				}
			}
			return related.GetAll();
		}

		/// <summary>
		/// Returns null for an unknown group rather than an empty list. Otherwise it returns a
		/// read-only view from the SortedArray.
		/// </summary>
		public System.Collections.Generic.List<string> GetValues(string groupKey)
		{
			ESBasic.Collections.SortedArray<string> values = groups.Get(groupKey);
			if (values == null)
			{
				return null;
			}
			return values.GetAllReadonly();
		}
	}
}
