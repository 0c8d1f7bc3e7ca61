/*
 * Holds a mutable pair of integers, lower and upper, set in the constructor and changed through
 * setters, with no ordering enforced between them.
 */
namespace Bounds
{
	internal class BoundsPair
	{
		public BoundsPair(int lower, int upper)
		{
			this.lower = lower;
			this.upper = upper;
		}

		public int GetLower()
		{
			return lower;
		}

		public void SetLower(int value)
		{
			lower = value;
		}

		public int GetUpper()
		{
			return upper;
		}

		public void SetUpper(int value)
		{
			upper = value;
		}

		private int lower;

		private int upper;
	}
}
