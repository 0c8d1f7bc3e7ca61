/*
 * Serializes an object as a length prefix followed by the values of its readable and writable
 * properties in name order, writes a prefix of -1 for null, and rebuilds objects by reading those
 * values back in the same order. GetTypeMetadata picks and sorts each type's properties once and
 * caches them, so writing, reading and DescribeType all walk the same property order. DescribeType
 * follows that order to write a text layout of each field's offset and size. A single shared
 * instance is exposed and can be replaced.
 */
namespace PropertySerialization
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using Annotations;
    using ESBasic;
    using ESBasic.Emit.ForEntity;
    using ESBasic.Helpers;
    using ESBasic.Serialization;
    using Resources;
    using Serialization;

    internal class Serializer : ObjectSerializer
    {
        /// <summary>
        /// Shared instance returned by GetInstance; SetInstance swaps it for every later caller.
        /// </summary>
        private static SerializerBase instance = new Serializer();

        /// <summary>
        /// Guarded by locking on itself, so lookup and insertion happen as one step and each type
        /// is built at most once.
        /// </summary>
        private Dictionary<Type, TypeMetadata> typeMetadataCache = new Dictionary<Type, TypeMetadata>();

        public static SerializerBase GetInstance()
        {
            return instance;
        }

        public static void SetInstance(SerializerBase serializer)
        {
            instance = serializer;
        }

        /// <summary>
        /// Builds the property list for a type on first use and returns the cached one afterwards;
        /// the read and write paths both depend on it giving the same order.
        /// </summary>
        private TypeMetadata GetTypeMetadata(Type type)
        {
            lock (this.typeMetadataCache)
            {
                if (this.typeMetadataCache.ContainsKey(type))
                {
                    return this.typeMetadataCache[type];
                }

                IPropertyQuicker propertyQuicker = PropertyQuickerFactory.CreatePropertyQuicker(type);
                List<PropertyInfo> list = new List<PropertyInfo>();
                PropertyInfo[] properties = type.GetProperties();
                foreach (PropertyInfo propertyInfo in properties)
                {
                    // Only properties with both a getter and a setter are kept, since reading back
                    // needs to set every value that was written.
                    if (!propertyInfo.CanRead || !propertyInfo.CanWrite)
                    {
                        continue;
                    }

                    if (propertyInfo.GetCustomAttributes(typeof(MemberTagAttribute), true).Length != 0)
                    {
                        continue;
                    }

                    if (propertyInfo.GetCustomAttributes(typeof(NotSerializedCompactlyAttribute), true).Length != 0)
                    {
                        continue;
                    }

                    list.Add(propertyInfo);
                }

                // Sorting by name makes the field order independent of the order reflection
                // returns properties in, so writer and reader agree.
                list.Sort((left, right) => left.Name.CompareTo(right.Name));
                TypeMetadata metadata = new TypeMetadata(propertyQuicker, list.ToArray());
                this.typeMetadataCache.Add(type, metadata);
                return metadata;
            }
        }

        protected override void WriteObjectBody(Type type, object obj, MemoryStream stream)
        {
            // A null object is written as a length of -1 with no body; ReadObjectBody treats any
            // value below zero as null.
            if (obj == null)
            {
                byte[] nullMarker = ByteConverter.ToBytes<int>(-1);
                stream.Write(nullMarker, 0, nullMarker.Length);
                return;
            }

            TypeMetadata metadata = this.GetTypeMetadata(type);
            // The body goes into a separate stream first so that its total length is known before
            // the prefix is written.
            MemoryStream bodyStream = new MemoryStream();
            for (int i = 0; i < metadata.GetProperties().Length; i++)
            {
                object value = metadata.GetPropertyQuicker().GetValue(obj, metadata.GetProperties()[i].Name);
                this.WriteObject(bodyStream, metadata.GetProperties()[i].PropertyType, value);
            }

            byte[] body = bodyStream.ToArray();
            // For example, a body of 12 bytes is written as the length 12 followed by those 12
            // bytes.
            byte[] lengthBytes = ByteConverter.ToBytes<int>(body.Length);
            stream.Write(lengthBytes, 0, lengthBytes.Length);
            stream.Write(body, 0, body.Length);
        }

        protected override object ReadObjectBody(Type type, byte[] buffer, ref int offset)
        {
            // The prefix only marks null here; the fields are then read one by one, and each
            // ReadValue call moves the offset forward.
            int length = ByteConverter.Parse<int>(buffer, ref offset);
            object obj = null;
            if (length > -1)
            {
                // The type needs a public parameterless constructor or to be a value type.
                obj = Activator.CreateInstance(type);
                TypeMetadata metadata = this.GetTypeMetadata(type);
                for (int i = 0; i < metadata.GetProperties().Length; i++)
                {
                    object value = this.ReadObject(metadata.GetProperties()[i].PropertyType, buffer, ref offset);
                    this.SetPropertyValue(type, metadata.GetPropertyQuicker(), obj, metadata.GetProperties()[i].Name, value);
                }
            }

            return obj;
        }

        private void SetPropertyValue(Type type, IPropertyQuicker propertyQuicker, object target, string propertyName, object value)
        {
            // For a value type, obj is a boxed copy, and setting through reflection changes that
            // box, which is what ReadObjectBody returns.
            if (type.IsValueType)
            {
                ReflectionHelper.SetProperty(target, propertyName, value);
            }
            else
            {
                propertyQuicker.SetValue(target, propertyName, value);
            }
        }

        /// <summary>
        /// The offset advances by fixed sizes, and each variable-length field adds a term to
        /// offsetExpression, so later offsets appear as a number plus those terms.
        /// </summary>
        public void DescribeType(string name, Type type, ref int offset, StringBuilder offsetExpression, StringBuilder output)
        {
            if (ByteConverter.SupportType(type))
            {
                // The size is measured by converting a default instance. For example, if an int
                // converts to 4 bytes, an int at offset 0 moves the offset to 4.
                object sample = Activator.CreateInstance(type);
                byte[] bytes = ByteConverter.ToBytes(type, sample);
                AppendField(output, name, TypeHelper.GetClassSimpleName(type), offset.ToString() + offsetExpression.ToString(), bytes.Length);
                offset = offset + bytes.Length;
                return;
            }

            // A string or byte array is listed as a 4-byte length field and then a data field
            // whose size is given by that length field's name. Its name is added to
            // offsetExpression because its real size is known only at runtime.
            if (type == typeof(string) || type == typeof(byte[]))
            {
                AppendField(output, name + ResourceStringDecoder.DecodeResourceString(742), ResourceStringDecoder.DecodeResourceString(752), offset.ToString() + offsetExpression.ToString(), 4);
                offset = offset + 4;
                AppendField(output, name, TypeHelper.GetClassSimpleName(type), offset.ToString() + offsetExpression.ToString(), name + ResourceStringDecoder.DecodeResourceString(742));
                offsetExpression.Append(string.Format(ResourceStringDecoder.DecodeResourceString(762), name));
                return;
            }

            // Generic and array types produce no entry and leave the offset unchanged.
            if (type.IsGenericType || type.IsArray)
            {
                return;
            }

            string className = TypeHelper.GetClassSimpleName(type);
            // Any other type gets a 4-byte length header labelled with its class name, then its
            // properties are described recursively in the same sorted order used when writing.
            AppendField(output, className + ResourceStringDecoder.DecodeResourceString(742), ResourceStringDecoder.DecodeResourceString(752), offset.ToString() + offsetExpression.ToString(), 4);
            offset = offset + 4;
            TypeMetadata metadata = this.GetTypeMetadata(type);
            for (int i = 0; i < metadata.GetProperties().Length; i++)
            {
                this.DescribeType(metadata.GetProperties()[i].Name, metadata.GetProperties()[i].PropertyType, ref offset, offsetExpression, output);
            }
        }

        /// <summary>
        /// Writes one entry from formatted text pieces. Size is an object so it can hold either a
        /// byte count or the name of a length field.
        /// </summary>
        private static void AppendField(StringBuilder output, string fieldName, string typeName, string offsetText, object size)
        {
            output.Append(string.Format(ResourceStringDecoder.DecodeResourceString(582), fieldName));
            output.Append(string.Format(ResourceStringDecoder.DecodeResourceString(624), typeName));
            output.Append(string.Format(ResourceStringDecoder.DecodeResourceString(656), offsetText));
            output.Append(string.Format(ResourceStringDecoder.DecodeResourceString(700), size));
            output.Append(ResourceStringDecoder.DecodeResourceString(736));
        }
    }
}
