// Stand-in for the ESBasic library (not served by any registry): written from this tree's calls only.
using System;
using System.Drawing;

namespace ESBasic.Geometry
{
	public static class GeometryHelper
	{
		/// <summary>
		/// The rectangle with the two points as opposite corners, whatever their order.
		/// </summary>
		public static Rectangle CreateRectangle(Point pt1, Point pt2)
		{
			return new Rectangle(Math.Min(pt1.X, pt2.X), Math.Min(pt1.Y, pt2.Y), Math.Abs(pt2.X - pt1.X), Math.Abs(pt2.Y - pt1.Y));
		}

		/// <summary>
		/// The square drawn from pt1 toward pt2, its side the smaller of the two distances.
		/// </summary>
		public static Rectangle CreateSquare(Point pt1, Point pt2)
		{
			int side = Math.Min(Math.Abs(pt2.X - pt1.X), Math.Abs(pt2.Y - pt1.Y));
			int x = pt2.X >= pt1.X ? pt1.X : pt1.X - side;
			int y = pt2.Y >= pt1.Y ? pt1.Y : pt1.Y - side;
			return new Rectangle(x, y, side, side);
		}

		/// <summary>
		/// The smallest rectangle holding every point.
		/// </summary>
		public static Rectangle ComputeBounds(Point[] pts)
		{
			if (pts == null || pts.Length == 0)
			{
				return Rectangle.Empty;
			}
			int minX = pts[0].X, minY = pts[0].Y, maxX = pts[0].X, maxY = pts[0].Y;
			foreach (Point pt in pts)
			{
				minX = Math.Min(minX, pt.X);
				minY = Math.Min(minY, pt.Y);
				maxX = Math.Max(maxX, pt.X);
				maxY = Math.Max(maxY, pt.Y);
			}
			return new Rectangle(minX, minY, maxX - minX, maxY - minY);
		}

		public static float ComputeLineLength(Point pt1, Point pt2)
		{
			double dx = pt2.X - pt1.X;
			double dy = pt2.Y - pt1.Y;
			return (float)Math.Sqrt(dx * dx + dy * dy);
		}

		public static Point MultiplePoint(Point pt, float multiple)
		{
			return new Point((int)(pt.X * multiple), (int)(pt.Y * multiple));
		}

		public static Rectangle MultipleRectangle(Rectangle rect, float multiple)
		{
			return new Rectangle((int)(rect.X * multiple), (int)(rect.Y * multiple), (int)(rect.Width * multiple), (int)(rect.Height * multiple));
		}
	}

	/// <summary>
	/// A triangle given by its three corners.
	/// </summary>
	public class Triangle
	{
		private readonly Point a;
		private readonly Point b;
		private readonly Point c;

		public Triangle(Point a, Point b, Point c)
		{
			this.a = a;
			this.b = b;
			this.c = c;
		}

		public Triangle(Point[] pts) : this(pts[0], pts[1], pts[2])
		{
		}

		public float Area
		{
			get { return Math.Abs(Cross(this.a, this.b, this.c)) / 2f; }
		}

		/// <summary>
		/// True when the point is inside the triangle or on its edges.
		/// </summary>
		public bool Contains(Point pt)
		{
			long d1 = Cross(this.a, this.b, pt);
			long d2 = Cross(this.b, this.c, pt);
			long d3 = Cross(this.c, this.a, pt);
			bool hasNeg = d1 < 0 || d2 < 0 || d3 < 0;
			bool hasPos = d1 > 0 || d2 > 0 || d3 > 0;
			return !(hasNeg && hasPos);
		}

		private static long Cross(Point p1, Point p2, Point p3)
		{
			return (long)(p2.X - p1.X) * (p3.Y - p1.Y) - (long)(p2.Y - p1.Y) * (p3.X - p1.X);
		}
	}
}
