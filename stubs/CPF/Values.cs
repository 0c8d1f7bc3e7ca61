// Stand-in for the CPF UI framework (not served by any registry): object model only, no drawing; written from this tree's calls.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using CPF.Drawing;

namespace CPF
{
	/// <summary>A length that is either unset (auto), a number of pixels or a percentage ("50%").</summary>
	public struct FloatField : IEquatable<FloatField>
	{
		private readonly byte kind;

		private FloatField(float value, byte kind)
		{
			Value = value;
			this.kind = kind;
		}

		public float Value { get; }

		internal bool IsAuto
		{
			get { return kind == 0; }
		}

		internal bool IsPercent
		{
			get { return kind == 2; }
		}

		public static implicit operator FloatField(float value)
		{
			return new FloatField(value, 1);
		}

		public static implicit operator FloatField(string text)
		{
			text = (text ?? "").Trim();
			if (text.Length == 0 || text.Equals("auto", StringComparison.OrdinalIgnoreCase))
			{
				return default;
			}
			if (text.EndsWith("%"))
			{
				return new FloatField(float.Parse(text.TrimEnd('%'), CultureInfo.InvariantCulture), 2);
			}
			return new FloatField(float.Parse(text, CultureInfo.InvariantCulture), 1);
		}

		public bool Equals(FloatField other)
		{
			return kind == other.kind && Value == other.Value;
		}

		public override bool Equals(object obj)
		{
			return obj is FloatField && Equals((FloatField)obj);
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(kind, Value);
		}
	}

	public struct SizeField
	{
		internal SizeField(FloatField width, FloatField height)
		{
			Width = width;
			Height = height;
		}

		internal FloatField Width { get; }

		internal FloatField Height { get; }

		public static SizeField Fill
		{
			get { return new SizeField("100%", "100%"); }
		}
	}

	/// <summary>Four edge widths, parsed from "all", "horizontal,vertical" or "left,top,right,bottom"; other text gives the default.</summary>
	public struct Thickness
	{
		public Thickness(ref float uniform) : this(uniform, uniform, uniform, uniform)
		{
		}

		internal Thickness(float left, float top, float right, float bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		internal float Left { get; }

		internal float Top { get; }

		internal float Right { get; }

		internal float Bottom { get; }

		public static implicit operator Thickness(string text)
		{
			float[] parts = Numbers(text);
			switch (parts.Length)
			{
				case 0:
					return default;
				case 1:
					return new Thickness(parts[0], parts[0], parts[0], parts[0]);
				case 2:
				case 3:
					return new Thickness(parts[0], parts[1], parts[0], parts[1]);
				default:
					return new Thickness(parts[0], parts[1], parts[2], parts[3]);
			}
		}

		// Text that is not numbers gives no numbers, so the value is its default: nothing is drawn, as a fill
		// keeps text it cannot read.
		internal static float[] Numbers(string text)
		{
			string[] parts = (text ?? "").Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
			float[] numbers = new float[parts.Length];
			for (int i = 0; i < parts.Length; i++)
			{
				if (!float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]))
				{
					return new float[0];
				}
			}
			return numbers;
		}
	}

	public struct CornerRadius
	{
		internal CornerRadius(float topLeft, float topRight, float bottomRight, float bottomLeft)
		{
			TopLeft = topLeft;
			TopRight = topRight;
			BottomRight = bottomRight;
			BottomLeft = bottomLeft;
		}

		internal float TopLeft { get; }

		internal float TopRight { get; }

		internal float BottomRight { get; }

		internal float BottomLeft { get; }

		public static implicit operator CornerRadius(string text)
		{
			float[] parts = Thickness.Numbers(text);
			if (parts.Length == 0)
			{
				return default;
			}
			if (parts.Length < 4)
			{
				return new CornerRadius(parts[0], parts[0], parts[0], parts[0]);
			}
			return new CornerRadius(parts[0], parts[1], parts[2], parts[3]);
		}
	}

	/// <summary>
	/// What fills an area: a colour given as a Color, a colour name or "#RGB", "#RRGGBB",
	/// "#AARRGGBB"; any other text is kept as it was given.
	/// </summary>
	public class ViewFill
	{
		private readonly string text;

		internal ViewFill(Color color)
		{
			Color = color;
			IsColor = true;
		}

		private ViewFill(string text)
		{
			this.text = text;
		}

		internal Color Color { get; }

		internal bool IsColor { get; }

		public static ViewFill Parse(string text)
		{
			Color color;
			return TryParseColor(text, out color) ? new ViewFill(color) : new ViewFill(text);
		}

		public static implicit operator ViewFill(Color color)
		{
			return new ViewFill(color);
		}

		public static implicit operator ViewFill(string text)
		{
			return text == null ? null : Parse(text);
		}

		internal static bool TryParseColor(string text, out Color color)
		{
			color = default;
			text = (text ?? "").Trim();
			if (text.StartsWith("#"))
			{
				string hex = text.Substring(1);
				uint value;
				if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
				{
					return false;
				}
				switch (hex.Length)
				{
					case 3:
						color = Color.FromArgb(255, (byte)((value >> 8 & 0xF) * 17), (byte)((value >> 4 & 0xF) * 17), (byte)((value & 0xF) * 17));
						return true;
					case 6:
						color = Color.FromArgb(0xFF000000 | value);
						return true;
					case 8:
						color = Color.FromArgb(value);
						return true;
					default:
						return false;
				}
			}
			PropertyInfo named = typeof(Color).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
			if (named != null && named.PropertyType == typeof(Color))
			{
				color = (Color)named.GetValue(null);
				return true;
			}
			return false;
		}

		public override string ToString()
		{
			return IsColor ? Color.ToString() : text;
		}
	}

	public class Cursor
	{
		internal Cursor()
		{
		}
	}

	public static class Cursors
	{
		public static Cursor Arrow { get; } = new Cursor();

		public static Cursor Cross { get; } = new Cursor();

		public static Cursor Hand { get; } = new Cursor();

		public static Cursor Ibeam { get; } = new Cursor();

		public static Cursor No { get; } = new Cursor();

		public static Cursor SizeAll { get; } = new Cursor();

		public static Cursor SizeNorthSouth { get; } = new Cursor();

		public static Cursor SizeWestEast { get; } = new Cursor();

		public static Cursor Wait { get; } = new Cursor();
	}
}
