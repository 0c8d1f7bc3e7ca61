/*
 * Holds a current count, a total and a size, and reports current as a fraction of total or formats
 * all four values as text.
 */
using System.Drawing;
using Localization;

namespace App.Layout
{
	internal class ViewportInfo
	{
		private int current;

		private int total;

		private Size size;

		public ViewportInfo(int current, int total)
		{
			this.current = current;
			this.total = total;
		}

		public int GetCurrent()
		{
			return this.current;
		}

		public void SetCurrent(int value)
		{
			this.current = value;
		}

		public int GetTotal()
		{
			return this.total;
		}

		public void SetTotal(int value)
		{
			this.total = value;
		}

		public Size GetSize()
		{
			return this.size;
		}

		public void SetSize(Size value)
		{
			this.size = value;
		}

		public float GetProgress()
		{
			// The float cast avoids integer division, so 3 of 4 gives 0.75 rather than 0; a total
			// of zero gives infinity or NaN instead of throwing.
			return (float)this.GetCurrent() / this.GetTotal();
		}

		public override string ToString()
		{
			// The format string receives current, total, width and height in that order.
			return string.Format(ResourceCipher.ReadEmbeddedString(3706), new object[]
			{
				this.GetCurrent(),
				this.GetTotal(),
				this.GetSize().Width,
				this.GetSize().Height
			});
		}
	}
}
