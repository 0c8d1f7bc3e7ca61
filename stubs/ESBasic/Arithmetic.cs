// Stand-in for the ESBasic library (not served by any registry): written from this tree's calls only.
using System.Collections.Generic;

namespace ESBasic.Arithmetic
{
	/// <summary>
	/// Knuth-Morris-Pratt search over arrays of any element type.
	/// </summary>
	public static class GenericKMP
	{
		/// <summary>
		/// The index in source of the first occurrence of pattern within source[offset .. offset+count),
		/// or -1. next is the pattern's failure table; when null or of the wrong size it is computed here.
		/// </summary>
		public static int ExecuteKMP<T>(T[] source, int offset, int count, T[] pattern, int[] next)
		{
			if (source == null || pattern == null || pattern.Length == 0 || count < pattern.Length)
			{
				return -1;
			}
			if (next == null || next.Length != pattern.Length)
			{
				next = GetNextArray(pattern);
			}
			EqualityComparer<T> eq = EqualityComparer<T>.Default;
			int end = offset + count;
			int j = 0;
			for (int i = offset; i < end; i++)
			{
				while (j > 0 && !eq.Equals(source[i], pattern[j]))
				{
					j = next[j - 1];
				}
				if (eq.Equals(source[i], pattern[j]))
				{
					j++;
				}
				if (j == pattern.Length)
				{
					return i - pattern.Length + 1;
				}
			}
			return -1;
		}

		private static int[] GetNextArray<T>(T[] pattern)
		{
			EqualityComparer<T> eq = EqualityComparer<T>.Default;
			int[] next = new int[pattern.Length];
			int k = 0;
			for (int i = 1; i < pattern.Length; i++)
			{
				while (k > 0 && !eq.Equals(pattern[i], pattern[k]))
				{
					k = next[k - 1];
				}
				if (eq.Equals(pattern[i], pattern[k]))
				{
					k++;
				}
				next[i] = k;
			}
			return next;
		}
	}
}
