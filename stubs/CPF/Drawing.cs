// Stand-in for the CPF UI framework (not served by any registry): object model only, no drawing; written from this tree's calls.
using System;
using System.Collections.Generic;
using CPF.Skia;

namespace CPF.Drawing
{
	public struct Color
	{
		private Color(byte a, byte r, byte g, byte b)
		{
			A = a;
			R = r;
			G = g;
			B = b;
		}

		public byte A { get; }

		public byte R { get; }

		public byte G { get; }

		public byte B { get; }

		public static Color FromArgb(byte a, byte r, byte g, byte b)
		{
			return new Color(a, r, g, b);
		}

		public static Color FromArgb(uint argb)
		{
			return new Color((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
		}

		public static Color Black
		{
			get { return FromArgb(0xFF000000); }
		}

		public static Color DeepSkyBlue
		{
			get { return FromArgb(0xFF00BFFF); }
		}

		public static Color LightGray
		{
			get { return FromArgb(0xFFD3D3D3); }
		}

		public static Color LightSkyBlue
		{
			get { return FromArgb(0xFF87CEFA); }
		}

		public static Color Red
		{
			get { return FromArgb(0xFFFF0000); }
		}

		public static Color Silver
		{
			get { return FromArgb(0xFFC0C0C0); }
		}

		public static Color Transparent
		{
			get { return FromArgb(0x00FFFFFF); }
		}

		public static Color White
		{
			get { return FromArgb(0xFFFFFFFF); }
		}

		/// <summary>"#RRGGBB" for an opaque colour, else "#AARRGGBB".</summary>
		public override string ToString()
		{
			return A == 255 ? string.Format("#{0:X2}{1:X2}{2:X2}", R, G, B) : string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
		}
	}

	public struct Point
	{
		public Point(float x, float y)
		{
			X = x;
			Y = y;
		}

		public float X { get; set; }

		public float Y { get; set; }

		public void Offset(float x, float y)
		{
			X += x;
			Y += y;
		}

		public bool Equals(Point other)
		{
			return X == other.X && Y == other.Y;
		}

		public override bool Equals(object obj)
		{
			return obj is Point && Equals((Point)obj);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(X, Y);
		}

	}

	public struct Size
	{
		public Size(float width, float height)
		{
			Width = width;
			Height = height;
		}

		public float Width { get; set; }

		public float Height { get; set; }

	}

	public struct Rect
	{
		public Rect(float x, float y, float width, float height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public Rect(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height)
		{
		}

		public Rect(Size size) : this(0, 0, size.Width, size.Height)
		{
		}

		public float X { get; set; }

		public float Y { get; set; }

		public float Width { get; set; }

		public float Height { get; set; }

		public float Left
		{
			get { return X; }
		}

		public float Right
		{
			get { return X + Width; }
		}

		public Point TopRight
		{
			get { return new Point(X + Width, Y); }
		}

		public bool Contains(Point point)
		{
			return point.X >= X && point.X <= X + Width && point.Y >= Y && point.Y <= Y + Height;
		}

	}

	/// <summary>A point in whole device pixels, as used for window and screen positions.</summary>
	public struct PixelPoint
	{
		public PixelPoint(int x, int y)
		{
			X = x;
			Y = y;
		}

		public int X { get; }

		public int Y { get; }
	}

	public struct Vector
	{
		public Vector(float x, float y)
		{
			X = x;
			Y = y;
		}

		public float X { get; }

		public float Y { get; }

		public float Length
		{
			get { return (float)Math.Sqrt(X * X + Y * Y); }
		}
	}

	/// <summary>An affine transform; a new Matrix is the identity.</summary>
	public struct Matrix
	{
		public Matrix()
		{
			M11 = 1;
			M12 = 0;
			M21 = 0;
			M22 = 1;
			OffsetX = 0;
			OffsetY = 0;
		}

		public float M11 { get; set; }

		public float M12 { get; set; }

		public float M21 { get; set; }

		public float M22 { get; set; }

		public float OffsetX { get; set; }

		public float OffsetY { get; set; }

		public void Scale(float scaleX, float scaleY)
		{
			Append(scaleX, 0, 0, scaleY, 0, 0);
		}

		public void ScaleAt(float scaleX, float scaleY, float centerX, float centerY)
		{
			Append(scaleX, 0, 0, scaleY, centerX - scaleX * centerX, centerY - scaleY * centerY);
		}

		public void RotateAt(float angle, float centerX, float centerY)
		{
			double radians = angle * Math.PI / 180;
			float cos = (float)Math.Cos(radians);
			float sin = (float)Math.Sin(radians);
			Append(cos, sin, -sin, cos, centerX * (1 - cos) + centerY * sin, centerY * (1 - cos) - centerX * sin);
		}

		private void Append(float m11, float m12, float m21, float m22, float dx, float dy)
		{
			float a = M11 * m11 + M12 * m21;
			float b = M11 * m12 + M12 * m22;
			float c = M21 * m11 + M22 * m21;
			float d = M21 * m12 + M22 * m22;
			float x = OffsetX * m11 + OffsetY * m21 + dx;
			float y = OffsetX * m12 + OffsetY * m22 + dy;
			M11 = a;
			M12 = b;
			M21 = c;
			M22 = d;
			OffsetX = x;
			OffsetY = y;
		}
	}

	public abstract class Transform
	{
	}

	public class MatrixTransform : Transform
	{
		public MatrixTransform(Matrix matrix)
		{
			Matrix = matrix;
		}

		internal Matrix Matrix { get; }
	}

	public abstract class Brush
	{
	}

	public class SolidColorBrush : Brush
	{
		public SolidColorBrush(Color color)
		{
			Color = color;
		}

		internal Color Color { get; }
	}

	public enum DashStyles
	{
		Solid,
		Dash
	}

	public class Stroke
	{
		public Stroke()
			: this(1)
		{
		}

		public Stroke(float width)
		{
			Width = width;
		}

		public float Width { get; set; }

		public DashStyles DashStyle { get; set; }
	}

	[Flags]
	public enum FontStyles
	{
		Regular = 0,
		Bold = 1,
		Italic = 2
	}

	public struct Font
	{
		public Font(string fontFamily, float fontSize, FontStyles fontStyle = FontStyles.Regular)
		{
			FontFamily = fontFamily;
			FontSize = fontSize;
			FontStyle = fontStyle;
		}

		public string FontFamily { get; }

		public float FontSize { get; }

		public FontStyles FontStyle { get; }

		/// <summary>The distance between two lines of this font.</summary>
		public float DefaultLineHeight
		{
			get { return DrawingFactory.Default.GetLineHeight(this); }
		}
	}

	public enum TextAlignment
	{
		Left,
		Center,
		Right
	}

	public enum TextTrimming
	{
		None
	}

	public struct TextDecoration
	{
	}

	public enum AntialiasMode
	{
		Default,
		AntiAlias
	}

	/// <summary>A path of straight lines and arcs, kept as its points.</summary>
	public class PathGeometry
	{
		internal readonly List<Point> Points = new List<Point>();

		public void BeginFigure(float x, float y)
		{
			Points.Add(new Point(x, y));
		}

		public void LineTo(float x, float y)
		{
			Points.Add(new Point(x, y));
		}

		public void ArcTo(Point point, Size size, float rotationAngle, bool isLargeArc, bool sweepClockwise)
		{
			Points.Add(point);
		}

		public void EndFigure(bool isClosed)
		{
			if (isClosed && Points.Count > 0)
			{
				Points.Add(Points[0]);
			}
		}
	}

	public class Geometry
	{
		public Geometry(PathGeometry path)
		{
			Path = path;
		}

		internal PathGeometry Path { get; }
	}

	/// <summary>Takes the drawing calls of a frame or of a bitmap; nothing is drawn.</summary>
	public class DrawingContext : IDisposable
	{
		internal DrawingContext(Bitmap target)
		{
			Target = target;
		}

		internal Bitmap Target { get; }

		public static DrawingContext FromBitmap(Bitmap bitmap)
		{
			return new DrawingContext(bitmap);
		}

		public AntialiasMode AntialiasMode { get; set; }

		public Matrix Transform { get; set; } = new Matrix();

		public DrawingFactory DrawingFactory
		{
			get { return DrawingFactory.Default; }
		}

		public void Clear(Color color)
		{
		}

		public void DrawImage(Image image, Rect destRect, Rect srcRect, float opacity = 1)
		{
		}

		public void DrawLine(Stroke stroke, Brush strokeBrush, Point point1, Point point2)
		{
		}

		public void DrawEllipse(Brush strokeBrush, Stroke stroke, Point center, float radiusX, float radiusY)
		{
		}

		public void FillEllipse(Brush fillBrush, Point center, float radiusX, float radiusY)
		{
		}

		public void DrawRectangle(Brush strokeBrush, Stroke stroke, Rect rect)
		{
		}

		public void FillRectangle(Brush fillBrush, Rect rect)
		{
		}

		public void DrawPath(Brush strokeBrush, Stroke stroke, PathGeometry path)
		{
		}

		public void FillPath(Brush fillBrush, PathGeometry path)
		{
		}

		public void FillGeometry(Brush fillBrush, Geometry geometry)
		{
		}

		public void DrawString(Point location, Brush fillBrush, string text, Font font, TextAlignment textAlignment = TextAlignment.Left, float maxWidth = float.MaxValue, TextDecoration decoration = default, float maxHeight = float.MaxValue, TextTrimming textTrimming = TextTrimming.None, Stroke stroke = null, Brush strokeFill = null)
		{
		}

		public void Dispose()
		{
		}
	}

	/// <summary>Measures text; Default is the factory of the platform chosen by Application.Initialize.</summary>
	public abstract class DrawingFactory
	{
		private static DrawingFactory current;

		public static DrawingFactory Default
		{
			get { return current ?? (current = new SkiaDrawingFactory()); }
			internal set { current = value; }
		}

		/// <summary>Width of the widest line and height of all lines, wrapping lines longer than maxWidth.</summary>
		public abstract Size MeasureString(string text, Font font, float maxWidth = float.MaxValue);

		internal abstract float GetLineHeight(Font font);
	}
}
