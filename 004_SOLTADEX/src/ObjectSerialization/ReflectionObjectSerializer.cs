/*
 * Serializes objects by reflection over their public properties that can be both read and written,
 * and describes the resulting byte layout as text. WriteValue and ReadValue both get their
 * property list from GetTypeMetadata, which caches one name-sorted list per type, so writing and
 * reading visit properties in the same order. A non-null object is written as an int length
 * followed by its properties' encodings, and null is written as the int -1. AppendSchema walks the
 * same property lists recursively, advancing a byte offset alongside that layout.
 */
using Annotations;
using ESBasic;
using ESBasic.Emit.ForEntity;
using ESBasic.Helpers;
using pnOW7lqi0eAagaPmlq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using tD0mJBToE8OqrPVHYw;

namespace ObjectSerialization
{
	internal class ReflectionObjectSerializer : ObjectSerialization.SerializerBase
	{
		/// <summary>
		/// Set to a new ReflectionObjectSerializer by the static constructor; SetInstance can
		/// replace it.
		/// </summary>
		private static Serializer instance;
		/// <summary>
		/// Keyed by type and shared by every call on this serializer; all access goes through a
		/// lock on the dictionary itself.
		/// </summary>
		private Dictionary<Type, TypeMetadata> typeMetadataCache = new Dictionary<Type, TypeMetadata>();

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static Serializer GetInstance()
		{
			return instance;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void SetInstance(Serializer value)
		{
			instance = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private TypeMetadata GetTypeMetadata(Type type)
		{
			// The lookup and the insert run under one lock, so two threads asking for a new type
			// cannot both add it, since Dictionary.Add would throw on a duplicate key.
			lock (typeMetadataCache)
			{
				if (typeMetadataCache.ContainsKey(type))
				{
					return typeMetadataCache[type];
				}

				IPropertyQuicker propertyQuicker = PropertyQuickerFactory.CreatePropertyQuicker(type);
				List<PropertyInfo> list = new List<PropertyInfo>();
				PropertyInfo[] properties = type.GetProperties();
				for (int i = 0; i < properties.Length; i++)
				{
					PropertyInfo propertyInfo = properties[i];
					// Read-only or write-only properties are skipped because ReadValue must be
					// able to set back every property that WriteValue wrote.
					if (!propertyInfo.CanRead || !propertyInfo.CanWrite)
					{
						continue;
					}
					// A property marked with either attribute is left out, and the attribute
					// lookup includes inherited attributes.
					if (propertyInfo.GetCustomAttributes(typeof(ExposedAttribute), true).Length == 0 && propertyInfo.GetCustomAttributes(typeof(ESBasic.Serialization.NotSerializedCompactlyAttribute), true).Length == 0)
					{
						list.Add(propertyInfo);
					}
				}
				// Reflection does not guarantee property order, so sorting by name fixes one order
				// for both sides; for example, properties Zeta and Alpha are always handled as
				// Alpha, then Zeta.
				list.Sort((PropertyInfo a, PropertyInfo b) => a.Name.CompareTo(b.Name));
				TypeMetadata metadata = new TypeMetadata(propertyQuicker, list.ToArray());
				typeMetadataCache.Add(type, metadata);
				return metadata;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void WriteValue(Type type, object value, MemoryStream stream)
		{
			if (value == null)
			{
				byte[] nullMarker = ByteConverter.ToBytes<int>(-1);
				stream.Write(nullMarker, 0, nullMarker.Length);
				return;
			}

			TypeMetadata metadata = GetTypeMetadata(type);
			// Properties are first written to a separate buffer so their total size is known
			// before the length prefix is written.
			MemoryStream memoryStream = new MemoryStream();
			PropertyInfo[] properties = metadata.GetProperties();
			for (int i = 0; i < properties.Length; i++)
			{
				object propertyValue = metadata.GetPropertyQuicker().GetValue(value, properties[i].Name);
				WriteObject(memoryStream, properties[i].PropertyType, propertyValue);
			}

			byte[] content = memoryStream.ToArray();
			byte[] lengthBytes = ByteConverter.ToBytes<int>(content.Length);
			stream.Write(lengthBytes, 0, lengthBytes.Length);
			stream.Write(content, 0, content.Length);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override object ReadValue(Type type, byte[] buffer, ref int offset)
		{
			// The length is only compared with -1; the properties that follow are read one after
			// another in the cached order, not bounded by this length.
			int length = ByteConverter.Parse<int>(buffer, ref offset);
			object obj = null;
			if (length > -1)
			{
				// Needs a parameterless constructor; for a value type, obj holds a boxed default
				// that the following loop fills in.
				obj = Activator.CreateInstance(type);
				TypeMetadata metadata = GetTypeMetadata(type);
				PropertyInfo[] properties = metadata.GetProperties();
				for (int i = 0; i < properties.Length; i++)
				{
					object value = ReadObject(properties[i].PropertyType, buffer, ref offset);
					SetPropertyValue(type, metadata.GetPropertyQuicker(), obj, properties[i].Name, value);
				}
			}
			return obj;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SetPropertyValue(Type type, IPropertyQuicker propertyQuicker, object target, string propertyName, object value)
		{
			// Value types are set through ReflectionHelper; reference types use the cached
			// property quicker.
			if (type.IsValueType)
			{
				ReflectionHelper.SetProperty(target, propertyName, value);
				return;
			}
			propertyQuicker.SetValue(target, propertyName, value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AppendSchema(string name, Type type, ref int offset, StringBuilder variableFields, StringBuilder layout)
		{
			if (ByteConverter.SupportType(type))
			{
				// A default instance is converted only to measure the fixed encoded size of the
				// type.
				object sample = Activator.CreateInstance(type);
				byte[] bytes = ByteConverter.ToBytes(type, sample);
				layout.Append(string.Format(Localization.ResourceCipher.ReadEmbeddedString(582), (object)name));
				layout.Append(string.Format(Localization.ResourceCipher.ReadEmbeddedString(624), (object)TypeHelper.GetClassSimpleName(type)));
				// The position text is the numeric offset followed by the accumulated
				// variable-field text, since earlier variable-length fields shift every later
				// position.
				layout.Append(string.Format(Localization.ResourceCipher.ReadEmbeddedString(656), (object)(offset.ToString() + variableFields.ToString())));
				layout.Append(string.Format(Localization.ResourceCipher.ReadEmbeddedString(700), (object)bytes.Length));
				layout.Append(Localization.ResourceCipher.ReadEmbeddedString(736));
				// Fixed-size fields advance the offset by their measured size, e.g. a 4-byte
				// encoding moves offset from 0 to 4.
				offset += bytes.Length;
				return;
			}

			if (type == typeof(string) || type == typeof(byte[]))
			{
				// Strings and byte arrays get two entries: a 4-byte length field, then a data
				// field whose size refers to that length field by name.
				layout.Append(string.Format(Localization.ResourceCipher.ReadEmbeddedString(582), (object)(name + Localization.ResourceCipher.ReadEmbeddedString(742))));
				layout.Append(string.Format(Localization.ResourceCipher.ReadEmbeddedString(624), (object)Localization.ResourceCipher.ReadEmbeddedString(752)));
				layout.Append(string.Format(Localization.ResourceCipher.ReadEmbeddedString(656), (object)(offset.ToString() + variableFields.ToString())));
				layout.Append(string.Format(Localization.ResourceCipher.ReadEmbeddedString(700), (object)4));
				layout.Append(Localization.ResourceCipher.ReadEmbeddedString(736));
				offset += 4;
				layout.Append(string.Format(Localization.ResourceCipher.ReadEmbeddedString(582), (object)name));
				layout.Append(string.Format(Localization.ResourceCipher.ReadEmbeddedString(624), (object)TypeHelper.GetClassSimpleName(type)));
				layout.Append(string.Format(Localization.ResourceCipher.ReadEmbeddedString(656), (object)(offset.ToString() + variableFields.ToString())));
				layout.Append(string.Format(Localization.ResourceCipher.ReadEmbeddedString(700), (object)(name + Localization.ResourceCipher.ReadEmbeddedString(742))));
				layout.Append(Localization.ResourceCipher.ReadEmbeddedString(736));
				// Recording the name here makes every later position include this field's variable
				// size.
				variableFields.Append(string.Format(Localization.ResourceCipher.ReadEmbeddedString(762), (object)name));
				return;
			}

			// Lists, dictionaries, other generic types and arrays add no layout entry and leave
			// offset unchanged.
			if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(IList<>) || type.GetGenericTypeDefinition() == typeof(List<>)))
			{
				return;
			}

			if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(IDictionary<,>) || type.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
			{
				return;
			}

			if (type.IsGenericType || type.IsArray)
			{
				return;
			}

			string simpleName = TypeHelper.GetClassSimpleName(type);
			// Any other type is described as the 4-byte length prefix that WriteValue writes,
			// labelled with the type's simple name rather than the name argument, followed by its
			// properties in cached order.
			layout.Append(string.Format(Localization.ResourceCipher.ReadEmbeddedString(582), (object)(simpleName + Localization.ResourceCipher.ReadEmbeddedString(742))));
			layout.Append(string.Format(Localization.ResourceCipher.ReadEmbeddedString(624), (object)Localization.ResourceCipher.ReadEmbeddedString(752)));
			layout.Append(string.Format(Localization.ResourceCipher.ReadEmbeddedString(656), (object)(offset.ToString() + variableFields.ToString())));
			layout.Append(string.Format(Localization.ResourceCipher.ReadEmbeddedString(700), (object)4));
			layout.Append(Localization.ResourceCipher.ReadEmbeddedString(736));
			offset += 4;

			TypeMetadata metadata = GetTypeMetadata(type);
			PropertyInfo[] properties = metadata.GetProperties();
			for (int i = 0; i < properties.Length; i++)
			{
				AppendSchema(properties[i].Name, properties[i].PropertyType, ref offset, variableFields, layout);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static ReflectionObjectSerializer()
		{
			// Runs once, before the type is first used, so GetInstance returns this object unless
			// SetInstance has replaced it.
			instance = new ReflectionObjectSerializer();
		}
	}
}
