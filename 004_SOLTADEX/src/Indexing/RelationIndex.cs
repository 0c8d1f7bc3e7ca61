/*
 * Keeps, for each key string, a sorted set of distinct strings related to it. AddRelation creates
 * a key's set on first use, GetValuesFor reads it back, and RemoveEverywhere deletes a string both
 * as a key and from every other key's set.
 */
using System;
using System.Runtime.CompilerServices;
using ESBasic.Collections;

namespace Indexing
{
	internal class RelationIndex
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public System.Collections.Generic.List<string> GetValuesFor(string a, string b)
		{
			if (!this.relations.ContainsKey(a))
			{
				// Unknown keys give a fresh empty list.
				return new System.Collections.Generic.List<string>();
			}
			return this.relations[a].GetAll();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AddRelation(string a, string b)
		{
			// Self-relations and null ends are ignored.
			if (a == b || a == null || b == null)
			{
				return;
			}
			if (!this.relations.ContainsKey(a))
			{
				this.relations.Add(a, new SortedArray<string>());
			}
			if (!this.relations[a].Contains(b))
			{
				this.relations[a].Add(b);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RemoveEverywhere(string a)
		{
			if (this.relations.ContainsKey(a))
			{
				this.relations.RemoveByKey(a);
			}
			foreach (SortedArray<string> sortedArray in this.relations.GetAllValueList())
			{
				sortedArray.Remove(a);
			}
		}

		private SortedArray<string, SortedArray<string>> relations;
	}
}
