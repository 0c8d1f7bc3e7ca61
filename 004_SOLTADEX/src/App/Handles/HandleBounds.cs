/*
 * Builds a small square grip rectangle centred on a point, with the half-size set to 3 by the
 * static constructor.
 */
using System.Drawing;
using System.Runtime.CompilerServices;

namespace App.Handles
{
	internal class HandleBounds
	{
		public static readonly int HalfGripSize;
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Rectangle GetGripRect(Point a)
		{
			// The fixed 6 width and height equal twice HalfGripSize, so point (10,10) yields a
			// rectangle spanning (7,7) to (13,13).
			return new Rectangle(a.X - HalfGripSize, a.Y - HalfGripSize, 6, 6);
		}
		
		[MethodImpl(MethodImplOptions.NoInlining)]
		static HandleBounds()
		{
			int num = 3;
			HalfGripSize = num;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsAlwaysTrue()
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsAlwaysFalse()
		{
			return false;
		}
	}
}
