// Stand-in for the ESBasic library (not served by any registry): written from this tree's calls only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;

namespace ESBasic.Helpers
{
	/// <summary>
	/// Binary serialization of object graphs without BinaryFormatter: every instance field is written
	/// (fields marked [NonSerialized] and delegates are left out, shared and cyclic references are kept),
	/// ISerializable types that have a serialization constructor go through GetObjectData and that constructor.
	/// </summary>
	public static class SerializeHelper
	{
		private const byte TagNull = 0;
		private const byte TagRef = 1;
		private const byte TagObject = 2;
		private const byte TagSimple = 3;
		private const byte TagType = 4;
		private const byte TagStruct = 5;
		private const byte TagSerializable = 6;
		private const byte TagArray = 7;
		private static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		public static byte[] SerializeObject(object obj)
		{
			MemoryStream stream = new MemoryStream();
			using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
			{
				new GraphWriter(writer).Write(obj);
			}
			return stream.ToArray();
		}

		public static object DeserializeBytes(byte[] buff, int offset, int count)
		{
			using (BinaryReader reader = new BinaryReader(new MemoryStream(buff, offset, count), Encoding.UTF8))
			{
				return new GraphReader(reader).ReadRoot();
			}
		}

		public static void SaveToFile(object obj, string filePath)
		{
			FileHelper.EnsureDirectoryExist(filePath);
			File.WriteAllBytes(filePath, SerializeObject(obj));
		}

		public static object ReadFromFile(string filePath)
		{
			byte[] data = File.ReadAllBytes(filePath);
			return DeserializeBytes(data, 0, data.Length);
		}

		private static bool IsSimple(Type t)
		{
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(TimeSpan) || t == typeof(Guid);
		}

		private static FieldInfo[] GetFields(Type type)
		{
			lock (fieldCache)
			{
				FieldInfo[] fields;
				if (fieldCache.TryGetValue(type, out fields))
				{
					return fields;
				}
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!f.IsNotSerialized && !f.FieldType.IsPointer && !typeof(Delegate).IsAssignableFrom(f.FieldType))
						{
							list.Add(f);
						}
					}
				}
				fields = list.ToArray();
				fieldCache[type] = fields;
				return fields;
			}
		}

		private static ConstructorInfo GetSerializationConstructor(Type type)
		{
			return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(SerializationInfo), typeof(StreamingContext) }, null);
		}

		private static Type ResolveType(string name)
		{
			Type type = Type.GetType(name, false) ?? TypeHelper.GetTypeByRegularName(name);
			if (type == null)
			{
				throw new SerializationException("Unknown type: " + name);
			}
			return type;
		}

		private sealed class GraphWriter
		{
			private readonly BinaryWriter writer;
			private readonly Dictionary<object, int> ids = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);

			public GraphWriter(BinaryWriter writer)
			{
				this.writer = writer;
			}

			public void Write(object obj)
			{
				if (obj == null || obj is Delegate)
				{
					this.writer.Write(TagNull);
					return;
				}
				Type type = obj.GetType();
				if (IsSimple(type))
				{
					this.writer.Write(TagSimple);
					this.writer.Write(type.AssemblyQualifiedName);
					this.WriteSimple(obj);
					return;
				}
				if (obj is Type)
				{
					this.writer.Write(TagType);
					this.writer.Write(((Type)obj).AssemblyQualifiedName);
					return;
				}
				if (type.IsValueType)
				{
					this.writer.Write(TagStruct);
					this.writer.Write(type.AssemblyQualifiedName);
					this.WriteFields(obj, type);
					return;
				}
				int id;
				if (this.ids.TryGetValue(obj, out id))
				{
					this.writer.Write(TagRef);
					this.writer.Write(id);
					return;
				}
				this.ids.Add(obj, this.ids.Count);
				if (type.IsArray)
				{
					Array array = (Array)obj;
					if (array.Rank != 1)
					{
						throw new SerializationException("Only one-dimensional arrays are supported: " + type);
					}
					this.writer.Write(TagArray);
					this.writer.Write(type.GetElementType().AssemblyQualifiedName);
					this.writer.Write(array.Length);
					foreach (object item in array)
					{
						this.Write(item);
					}
					return;
				}
				bool custom = obj is ISerializable && GetSerializationConstructor(type) != null;
				this.writer.Write(custom ? TagSerializable : TagObject);
				this.writer.Write(type.AssemblyQualifiedName);
				if (custom)
				{
					SerializationInfo info = new SerializationInfo(type, new FormatterConverter());
					((ISerializable)obj).GetObjectData(info, new StreamingContext(StreamingContextStates.All));
					this.writer.Write(info.MemberCount);
					foreach (SerializationEntry entry in info)
					{
						this.writer.Write(entry.Name);
						this.Write(entry.Value);
					}
					return;
				}
				this.WriteFields(obj, type);
			}

			private void WriteFields(object obj, Type type)
			{
				foreach (FieldInfo f in GetFields(type))
				{
					this.Write(f.GetValue(obj));
				}
			}

			private void WriteSimple(object obj)
			{
				if (obj is string)
				{
					this.writer.Write((string)obj);
					return;
				}
				Type type = obj.GetType();
				if (type.IsEnum)
				{
					this.writer.Write(Convert.ToInt64(obj));
					return;
				}
				switch (obj)
				{
					case bool v: this.writer.Write(v); break;
					case byte v: this.writer.Write(v); break;
					case sbyte v: this.writer.Write(v); break;
					case char v: this.writer.Write((ushort)v); break;
					case short v: this.writer.Write(v); break;
					case ushort v: this.writer.Write(v); break;
					case int v: this.writer.Write(v); break;
					case uint v: this.writer.Write(v); break;
					case long v: this.writer.Write(v); break;
					case ulong v: this.writer.Write(v); break;
					case float v: this.writer.Write(v); break;
					case double v: this.writer.Write(v); break;
					case decimal v: this.writer.Write(v); break;
					case IntPtr v: this.writer.Write((long)v); break;
					case UIntPtr v: this.writer.Write((ulong)v); break;
					case DateTime v: this.writer.Write(v.ToBinary()); break;
					case TimeSpan v: this.writer.Write(v.Ticks); break;
					case Guid v: this.writer.Write(v.ToByteArray()); break;
				}
			}
		}

		private sealed class GraphReader
		{
			private readonly BinaryReader reader;
			private readonly List<object> objects = new List<object>();
			private readonly List<IDeserializationCallback> callbacks = new List<IDeserializationCallback>();

			public GraphReader(BinaryReader reader)
			{
				this.reader = reader;
			}

			public object ReadRoot()
			{
				object root = this.Read();
				foreach (IDeserializationCallback callback in this.callbacks)
				{
					callback.OnDeserialization(root);
				}
				return root;
			}

			private object Read()
			{
				byte tag = this.reader.ReadByte();
				switch (tag)
				{
					case TagNull:
						return null;
					case TagRef:
						return this.objects[this.reader.ReadInt32()];
					case TagSimple:
						return this.ReadSimple(ResolveType(this.reader.ReadString()));
					case TagType:
						return ResolveType(this.reader.ReadString());
					case TagStruct:
					{
						Type type = ResolveType(this.reader.ReadString());
						object box = RuntimeHelpers.GetUninitializedObject(type);
						this.ReadFields(box, type);
						return box;
					}
					case TagArray:
					{
						Type elementType = ResolveType(this.reader.ReadString());
						Array array = Array.CreateInstance(elementType, this.reader.ReadInt32());
						this.objects.Add(array);
						for (int i = 0; i < array.Length; i++)
						{
							array.SetValue(this.Read(), i);
						}
						return array;
					}
					case TagObject:
					{
						Type type = ResolveType(this.reader.ReadString());
						object obj = RuntimeHelpers.GetUninitializedObject(type);
						this.objects.Add(obj);
						this.ReadFields(obj, type);
						return obj;
					}
					case TagSerializable:
					{
						Type type = ResolveType(this.reader.ReadString());
						object obj = RuntimeHelpers.GetUninitializedObject(type);
						this.objects.Add(obj);
						SerializationInfo info = new SerializationInfo(type, new FormatterConverter());
						int count = this.reader.ReadInt32();
						for (int i = 0; i < count; i++)
						{
							string name = this.reader.ReadString();
							object val = this.Read();
							info.AddValue(name, val, val == null ? typeof(object) : val.GetType());
						}
						ConstructorInfo ctor = GetSerializationConstructor(type);
						if (ctor == null)
						{
							throw new SerializationException("No serialization constructor on " + type);
						}
						ctor.Invoke(obj, new object[] { info, new StreamingContext(StreamingContextStates.All) });
						if (obj is IDeserializationCallback)
						{
							this.callbacks.Add((IDeserializationCallback)obj);
						}
						return obj;
					}
				}
				throw new SerializationException("Corrupt data: tag " + tag);
			}

			private void ReadFields(object obj, Type type)
			{
				foreach (FieldInfo f in GetFields(type))
				{
					f.SetValue(obj, this.Read());
				}
			}

			private object ReadSimple(Type type)
			{
				if (type == typeof(string))
				{
					return this.reader.ReadString();
				}
				if (type.IsEnum)
				{
					return Enum.ToObject(type, this.reader.ReadInt64());
				}
				switch (Type.GetTypeCode(type))
				{
					case TypeCode.Boolean: return this.reader.ReadBoolean();
					case TypeCode.Byte: return this.reader.ReadByte();
					case TypeCode.SByte: return this.reader.ReadSByte();
					case TypeCode.Char: return (char)this.reader.ReadUInt16();
					case TypeCode.Int16: return this.reader.ReadInt16();
					case TypeCode.UInt16: return this.reader.ReadUInt16();
					case TypeCode.Int32: return this.reader.ReadInt32();
					case TypeCode.UInt32: return this.reader.ReadUInt32();
					case TypeCode.Int64: return this.reader.ReadInt64();
					case TypeCode.UInt64: return this.reader.ReadUInt64();
					case TypeCode.Single: return this.reader.ReadSingle();
					case TypeCode.Double: return this.reader.ReadDouble();
					case TypeCode.Decimal: return this.reader.ReadDecimal();
					case TypeCode.DateTime: return DateTime.FromBinary(this.reader.ReadInt64());
				}
				if (type == typeof(IntPtr))
				{
					return (IntPtr)this.reader.ReadInt64();
				}
				if (type == typeof(UIntPtr))
				{
					return (UIntPtr)this.reader.ReadUInt64();
				}
				if (type == typeof(TimeSpan))
				{
					return new TimeSpan(this.reader.ReadInt64());
				}
				return new Guid(this.reader.ReadBytes(16));
			}
		}
	}
}
