// Stand-in for the ESBasic library (not served by any registry): written from this tree's calls only.
using System;
using System.Buffers.Binary;
using System.Reflection;

namespace ESBasic
{
	/// <summary>
	/// Fixed-size values (primitives, enums by their underlying type, DateTime as ticks) to and from little-endian bytes.
	/// </summary>
	public static class ByteConverter
	{
		public static bool SupportType(Type type)
		{
			if (type == null)
			{
				return false;
			}
			if (type.IsEnum)
			{
				return true;
			}
			return type == typeof(DateTime) || (type.IsPrimitive && type != typeof(IntPtr) && type != typeof(UIntPtr));
		}

		public static byte[] ToBytes<T>(T val)
		{
			return ToBytes(typeof(T), val);
		}

		public static byte[] ToBytes(Type type, object val)
		{
			if (type.IsEnum)
			{
				type = Enum.GetUnderlyingType(type);
				val = val == null ? Activator.CreateInstance(type) : Convert.ChangeType(val, type);
			}
			if (val == null)
			{
				val = Activator.CreateInstance(type);
			}
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean: return new byte[] { (bool)val ? (byte)1 : (byte)0 };
				case TypeCode.Byte: return new byte[] { (byte)val };
				case TypeCode.SByte: return new byte[] { (byte)(sbyte)val };
				case TypeCode.Char: return Write2((ushort)(char)val);
				case TypeCode.Int16: return Write2((ushort)(short)val);
				case TypeCode.UInt16: return Write2((ushort)val);
				case TypeCode.Int32: return Write4((uint)(int)val);
				case TypeCode.UInt32: return Write4((uint)val);
				case TypeCode.Int64: return Write8((ulong)(long)val);
				case TypeCode.UInt64: return Write8((ulong)val);
				case TypeCode.Single: return Write4(BitConverter.SingleToUInt32Bits((float)val));
				case TypeCode.Double: return Write8(BitConverter.DoubleToUInt64Bits((double)val));
				case TypeCode.DateTime: return Write8((ulong)((DateTime)val).Ticks);
			}
			throw new NotSupportedException("ByteConverter does not support " + type.FullName);
		}

		public static T Parse<T>(byte[] buff, ref int offset)
		{
			return (T)Parse(typeof(T), buff, ref offset);
		}

		public static object Parse(Type type, byte[] buff, ref int offset)
		{
			if (type.IsEnum)
			{
				object raw = Parse(Enum.GetUnderlyingType(type), buff, ref offset);
				return Enum.ToObject(type, raw);
			}
			ReadOnlySpan<byte> span = buff.AsSpan(offset);
			object result;
			int size;
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean: result = span[0] != 0; size = 1; break;
				case TypeCode.Byte: result = span[0]; size = 1; break;
				case TypeCode.SByte: result = (sbyte)span[0]; size = 1; break;
				case TypeCode.Char: result = (char)BinaryPrimitives.ReadUInt16LittleEndian(span); size = 2; break;
				case TypeCode.Int16: result = BinaryPrimitives.ReadInt16LittleEndian(span); size = 2; break;
				case TypeCode.UInt16: result = BinaryPrimitives.ReadUInt16LittleEndian(span); size = 2; break;
				case TypeCode.Int32: result = BinaryPrimitives.ReadInt32LittleEndian(span); size = 4; break;
				case TypeCode.UInt32: result = BinaryPrimitives.ReadUInt32LittleEndian(span); size = 4; break;
				case TypeCode.Int64: result = BinaryPrimitives.ReadInt64LittleEndian(span); size = 8; break;
				case TypeCode.UInt64: result = BinaryPrimitives.ReadUInt64LittleEndian(span); size = 8; break;
				case TypeCode.Single: result = BitConverter.UInt32BitsToSingle(BinaryPrimitives.ReadUInt32LittleEndian(span)); size = 4; break;
				case TypeCode.Double: result = BitConverter.UInt64BitsToDouble(BinaryPrimitives.ReadUInt64LittleEndian(span)); size = 8; break;
				case TypeCode.DateTime: result = new DateTime(BinaryPrimitives.ReadInt64LittleEndian(span)); size = 8; break;
				default: throw new NotSupportedException("ByteConverter does not support " + type.FullName);
			}
			offset += size;
			return result;
		}

		private static byte[] Write2(ushort v)
		{
			byte[] b = new byte[2];
			BinaryPrimitives.WriteUInt16LittleEndian(b, v);
			return b;
		}

		private static byte[] Write4(uint v)
		{
			byte[] b = new byte[4];
			BinaryPrimitives.WriteUInt32LittleEndian(b, v);
			return b;
		}

		private static byte[] Write8(ulong v)
		{
			byte[] b = new byte[8];
			BinaryPrimitives.WriteUInt64LittleEndian(b, v);
			return b;
		}
	}

	/// <summary>
	/// A segment of a byte array: Data from Offset, Length bytes.
	/// </summary>
	public class DataBuffer
	{
		public DataBuffer(byte[] data, int offset, int length)
		{
			this.Data = data;
			this.Offset = offset;
			this.Length = length;
		}

		public byte[] Data { get; private set; }

		public int Offset { get; private set; }

		public int Length { get; private set; }

		/// <summary>
		/// The segment's bytes alone, copied into an array of Length bytes.
		/// </summary>
		public byte[] GetPureData()
		{
			if (this.Offset == 0 && this.Data != null && this.Data.Length == this.Length)
			{
				return this.Data;
			}
			byte[] pure = new byte[this.Length];
			Buffer.BlockCopy(this.Data, this.Offset, pure, 0, this.Length);
			return pure;
		}
	}

	/// <summary>
	/// The text shown for an enum value; GetFieldText reads it back (the value's name when there is none).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class EnumDescription : Attribute
	{
		public EnumDescription(string text)
		{
			this.Text = text;
		}

		public string Text { get; private set; }

		public static string GetFieldText(object enumValue)
		{
			if (enumValue == null)
			{
				return null;
			}
			string name = enumValue.ToString();
			FieldInfo field = enumValue.GetType().GetField(name, BindingFlags.Public | BindingFlags.Static);
			if (field == null)
			{
				return name;
			}
			EnumDescription attr = field.GetCustomAttribute<EnumDescription>(false);
			return attr == null ? name : attr.Text;
		}
	}

	/// <summary>
	/// Two values carried together, e.g. as the state object of an asynchronous call.
	/// </summary>
	public class Parameter<T1, T2>
	{
		public Parameter()
		{
		}

		public Parameter(T1 a1, T2 a2)
		{
			this.Arg1 = a1;
			this.Arg2 = a2;
		}

		public T1 Arg1 { get; set; }

		public T2 Arg2 { get; set; }
	}
}
