/*
 * Turns objects into a flat byte layout and back by running both directions through the same
 * ordered chain of type checks. Writing and reading mirror each other branch for branch, so bytes
 * from WriteObject can be read back by ReadObject for the same declared type.
 * ESBasic.ByteConverter covers the types it supports. Color, Rectangle, string, byte[], generic
 * lists, generic dictionaries and interface-typed values have their own layouts, and the last four
 * recurse into element, key, value or runtime types. Subclasses add cases through
 * TryWriteCustom/TryReadCustom and must supply WriteValue/ReadValue for everything else.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using ESBasic.Helpers;
using SOLTADEX.Communication.Basic;


namespace ObjectSerialization
{
    abstract class SerializerBase : pnOW7lqi0eAagaPmlq.Serializer
    {
        /// <summary>
        /// Last step of WriteObject, reached only by types that no earlier branch or TryWriteCustom
        /// claimed and that are not arrays.
        /// </summary>
        protected abstract void WriteValue(Type type, object obj, MemoryStream stream);
        /// <summary>
        /// Must advance offset by exactly the bytes the matching WriteValue wrote, because every
        /// later read in the same buffer continues from that offset.
        /// </summary>
        protected abstract object ReadValue(Type type, byte[] buffer, ref int offset);





        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] Serialize<T>(T obj)
        {
            // The layout follows the static type T, not the runtime type of obj; only
            // interface-typed values trigger a runtime type lookup.
            Type type = typeof(T);
            return Serialize(type, obj);
        }





        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] Serialize(Type type, object obj)
        {
            // Each call writes into its own stream, so calls share no buffer state.
            MemoryStream stream = new MemoryStream();
            WriteObject(stream, type, obj);

            // ToArray returns only the bytes written, not the stream's spare capacity.
            byte[] result = stream.ToArray();
            return result;
        }





        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void WriteObject(MemoryStream stream, Type type, object obj)
        {
            // object, and any type whose full name starts with the embedded prefix, contributes
            // zero bytes; ReadObject applies the same test and returns null for them.
            bool isSkipped = type == typeof(object) || type.FullName.StartsWith(Localization.ResourceCipher.ReadEmbeddedString(140));
            if (isSkipped)
            {
                return;
            }

            // An IPEndPoint is wrapped in AgileIPE and then passes through the remaining checks as
            // AgileIPE. A null endpoint stays null but is still written under AgileIPE's layout,
            // which ReadObject unwraps again.
            bool isEndPoint = type == typeof(IPEndPoint);
            if (isEndPoint)
            {
                if (obj != null)
                {
                    obj = new AgileIPE((IPEndPoint)obj);
                }

                type = typeof(AgileIPE);
            }

            // This check comes before the drawing, string and collection branches, so
            // ByteConverter's layout applies to any type it claims.
            bool isSupported = ESBasic.ByteConverter.SupportType(type);
            if (isSupported)
            {
                byte[] data = ESBasic.ByteConverter.ToBytes(type, obj);
                stream.Write(data, 0, data.Length);
                return;
            }

            bool isColor = type == typeof(Color);
            if (isColor)
            {
                // Color is a value type, so a null obj cannot be unboxed here and throws.
                Color color = (Color)obj;
                byte[] alpha;
                // Each channel is widened to a short and only its first byte is written, which on
                // little-endian machines is the channel itself: A = 200 gives bytes [200, 0] and
                // writes 200. The four bytes go out in A, R, G, B order to match Color.FromArgb in
                // ReadObject.
                alpha = BitConverter.GetBytes((short)color.A);

                byte[] red;
                red = BitConverter.GetBytes((short)color.R);

                byte[] green;
                green = BitConverter.GetBytes((short)color.G);

                byte[] blue;
                blue = BitConverter.GetBytes((short)color.B);

                stream.Write(alpha, 0, 1);
                stream.Write(red, 0, 1);
                stream.Write(green, 0, 1);
                stream.Write(blue, 0, 1);

                return;
            }
            
            bool isRectangle = type == typeof(Rectangle);
            if (isRectangle)
            {
                Rectangle rectangle = (Rectangle)obj;

                // Fixed 16-byte block: X at 0, Y at 4, Width at 8, Height at 12, each a 4-byte int
                // in BitConverter's machine order, read back in the same order by ReadObject.
                byte[] rectangleBytes = new byte[16];
                byte[] xBytes = BitConverter.GetBytes((int)rectangle.X);
                Buffer.BlockCopy(xBytes, 0, rectangleBytes, 0, xBytes.Length);

                byte[] yBytes = BitConverter.GetBytes((int)rectangle.Y);
                Buffer.BlockCopy(yBytes, 0, rectangleBytes, 4, yBytes.Length);

                byte[] widthBytes = BitConverter.GetBytes((int)rectangle.Width);
                Buffer.BlockCopy(widthBytes, 0, rectangleBytes, 8, widthBytes.Length);

                byte[] heightBytes = BitConverter.GetBytes((int)rectangle.Height);
                Buffer.BlockCopy(heightBytes, 0, rectangleBytes, 12, heightBytes.Length);
                stream.Write(rectangleBytes, 0, 16);

                return;
            }

            bool isString = type == typeof(string);
            if (isString)
            {
                byte[] lengthBytes;
                // A null string is written as a length of -1 with no payload, and an empty string
                // as 0. The reader maps these back to null and string.Empty.
                if (obj == null)
                {
                    lengthBytes = ESBasic.ByteConverter.ToBytes<int>(-1);
                    stream.Write(lengthBytes, 0, lengthBytes.Length);
                    return;
                }

                byte[] textBytes = Encoding.UTF8.GetBytes(obj.ToString());
                // The prefix counts UTF-8 bytes, not characters: "héllo" has 5 characters but
                // writes prefix 6 followed by 6 bytes.
                lengthBytes = ESBasic.ByteConverter.ToBytes<int>(textBytes.Length);
                stream.Write(lengthBytes, 0, lengthBytes.Length);
                
                stream.Write(textBytes, 0, textBytes.Length);

                return;
            }

            bool isByteArray = type == typeof(byte[]);
            if (isByteArray)
            {
                byte[] bytes = (byte[])obj;
                byte[] lengthBytes;
                // Same -1 convention for a null array. An empty array writes prefix 0 and no
                // payload, and reads back as an empty array, not null.
                if (bytes == null)
                {
                    lengthBytes = ESBasic.ByteConverter.ToBytes<int>(-1);
                    stream.Write(lengthBytes, 0, lengthBytes.Length);
                    return;
                }

                lengthBytes = ESBasic.ByteConverter.ToBytes(bytes.Length);
                stream.Write(lengthBytes, 0, lengthBytes.Length);

                stream.Write(bytes, 0, bytes.Length);
                return;
            }

            // Only a declared type of IList<T> or List<T> matches here; other generic collections
            // fall through to later branches. The layout is a 4-byte count (-1 for null) followed
            // by each element.
            bool isList = type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(IList<>) || type.GetGenericTypeDefinition() == typeof(List<>));
            if (isList)
            {
                byte[] countBytes;
                if (obj == null)
                {
                    countBytes = ESBasic.ByteConverter.ToBytes<int>(-1);
                    stream.Write(countBytes, 0, 4);
                    return;
                }

                // Elements are written under the declared element type, so a runtime subtype is
                // encoded as that type unless the element type is an interface.
                Type elementType = type.GetGenericArguments()[0];

                IList list = (IList)obj;
                countBytes = ESBasic.ByteConverter.ToBytes<int>(list.Count);
                stream.Write(countBytes, 0, 4);

                for (int index = 0; index < list.Count; index++)
                {
                    WriteObject(stream, elementType, list[index]);
                }

                return;
            }

            bool isDictionary = type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(IDictionary<,>) || type.GetGenericTypeDefinition() == typeof(Dictionary<,>));
            if (isDictionary)
            {
                byte[] countBytes;
                if (obj == null)
                {
                    countBytes = ESBasic.ByteConverter.ToBytes<int>(-1);
                    stream.Write(countBytes, 0, 4);
                    return;
                }

                Type keyType = type.GetGenericArguments()[0];
                Type valueType = type.GetGenericArguments()[1];

                // Entries are enumerated through ICollection and each entry's two parts are
                // fetched by reflection through property names kept as embedded strings. Key and
                // value are written alternately per entry, in enumeration order, and the reader
                // rebuilds them in that order.
                ICollection entries = (ICollection)obj;
                countBytes = ESBasic.ByteConverter.ToBytes<int>(entries.Count);
                stream.Write(countBytes, 0, 4);

                foreach (object entry in entries)
                {
                    object key = ReflectionHelper.GetProperty(entry, Localization.ResourceCipher.ReadEmbeddedString(174));
                    object value = ReflectionHelper.GetProperty(entry, Localization.ResourceCipher.ReadEmbeddedString(184));
                    WriteObject(stream, keyType, key);
                    WriteObject(stream, valueType, value);
                }

                return;
            }

            // Writes the value's runtime type name as a UTF-8 length prefix plus bytes, then the
            // object under that runtime type. For null, the interface's own name is written,
            // followed by -1.
            bool isInterface = type.IsInterface;
            if (isInterface)
            {
                Type actualType = type;
                if (obj != null)
                {
                    actualType = obj.GetType();
                }

                string typeName = ESBasic.Helpers.TypeHelper.GetTypeRegularName(actualType);
                byte[] nameBytes = Encoding.UTF8.GetBytes(typeName);
                byte[] nameLengthBytes = ESBasic.ByteConverter.ToBytes<int>(nameBytes.Length);
                stream.Write(nameLengthBytes, 0, nameLengthBytes.Length);
                stream.Write(nameBytes, 0, nameBytes.Length);

                if (obj == null)
                {
                    byte[] nullBytes = ESBasic.ByteConverter.ToBytes<int>(-1);
                    stream.Write(nullBytes, 0, nullBytes.Length);
                    return;
                }

                // Recurses with the concrete type, so the payload uses that type's branch or
                // WriteValue, not the interface's.
                WriteObject(stream, actualType, obj);
                return;
            }

            // The hook runs after every built-in branch, so it cannot change how the types above
            // are encoded.
            bool isCustom = TryWriteCustom(stream, type, obj);
            if (isCustom)
            {
                return;
            }

            // Arrays other than byte[], which was handled above, are rejected here and never reach
            // WriteValue.
            if (type.IsArray)
            {
                throw new Exception(string.Format("SOLTADEX.Net框架【未能识别的对象类型：{0}】。", type));
            }

            WriteValue(type, obj, stream);
        }





        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool TryWriteCustom(MemoryStream stream, Type type, object obj)
        {
            // The default claims no type, so every remaining type goes to WriteValue.
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public T Deserialize<T>(byte[] buffer, int offset) where T : new()
        {
            Type type = typeof(T);
            // Fails before any read, with a message that names the requested type.
            if (buffer == null) throw new NullReferenceException(string.Format("{0} 对象的源字节数组为null。", type));

            // The caller's offset is copied, so the number of bytes consumed is not reported back.
            int position = offset;
            return (T)ReadObject(type, buffer, ref position);
        }





        [MethodImpl(MethodImplOptions.NoInlining)]
        protected object ReadObject(Type type, byte[] buffer, ref int offset)
        {
            bool isSkipped = type == typeof(object) || type.FullName.StartsWith(Localization.ResourceCipher.ReadEmbeddedString(140));
            if (isSkipped)
            {
                return null;
            }

            bool isEndPoint = type == typeof(IPEndPoint);
            if (isEndPoint)
            {
                // Reads the AgileIPE layout the writer produced and returns its IPEndPoint, or
                // null if the wrapper itself decoded as null.
                AgileIPE agileIPE = (AgileIPE)ReadObject(typeof(AgileIPE), buffer, ref offset);
                bool isNull = agileIPE == null;
                if (isNull)
                {
                    return null;
                }
                
                return agileIPE.IPEndPoint;
            }

            bool isSupported = ESBasic.ByteConverter.SupportType(type);
            if (isSupported)
            {
                return ESBasic.ByteConverter.Parse(type, buffer, ref offset);
            }

            bool isColor = type == typeof(Color);
            if (isColor)
            {
                // The four bytes are taken as A, R, G, B, matching the writer's order, and offset
                // moves past all four.
                Color color = Color.FromArgb((int)buffer[offset], (int)buffer[offset + 1], (int)buffer[offset + 2], (int)buffer[offset + 3]);
                offset = offset + 4;
                return color;
            }
            
            bool isRectangle = type == typeof(Rectangle);
            if (isRectangle)
            {
                int x = BitConverter.ToInt32(buffer, offset);
                offset = offset + 4;
                int y = BitConverter.ToInt32(buffer, offset);
                offset = offset + 4;
                int width = BitConverter.ToInt32(buffer, offset);
                offset = offset + 4;
                int height = BitConverter.ToInt32(buffer, offset);
                offset = offset + 4;
                Rectangle rectangle = new System.Drawing.Rectangle(x, y, width, height);
                return rectangle;
            }

            bool isString = type == typeof(string);
            if (isString)
            {
                // Any negative length yields null and zero yields an empty string; in both cases
                // only the 4-byte prefix is consumed.
                int length = ESBasic.ByteConverter.Parse<int>(buffer, ref offset);

                string text = null;
                if (length > 0)
                {
                    text = System.Text.Encoding.UTF8.GetString(buffer, offset, length);
                    offset = offset + length;
                }
                else if (length == 0)
                {
                    text = string.Empty;
                }

                return text;
            }

            bool isByteArray = type == typeof(byte[]);
            if (isByteArray)
            {
                byte[] bytes = null;
                int length = ESBasic.ByteConverter.Parse<int>(buffer, ref offset);
                
                // A length of 0 gives an empty array; a negative length gives null with only the
                // prefix consumed.
                if (length > -1)
                {
                    bytes = new byte[length];
                    Buffer.BlockCopy(buffer, offset, bytes, 0, length);
                    offset = offset + length;
                }

                return bytes;
            }

            bool isList = type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(IList<>) || type.GetGenericTypeDefinition() == typeof(List<>));
            if (isList)
            {
                int count = ESBasic.ByteConverter.Parse<int>(buffer, ref offset);

                IList list = null;
                bool hasList = count > -1;
                if (hasList)
                {
                    Type elementType = type.GetGenericArguments()[0];
                    // A List<T> is always built, even when the declared type is IList<T>, so the
                    // result fits either declared type. A count of -1 returns null.
                    Type listType = typeof(List<>).MakeGenericType(new Type[1] { elementType });

                    list = (IList)Activator.CreateInstance(listType);
                    for (int index = 0; index < count; index++)
                    {
                        object element = ReadObject(elementType, buffer, ref offset);
                        list.Add(element);
                    }
                }

                return list;
            }

            bool isDictionary = type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(IDictionary<,>) || type.GetGenericTypeDefinition() == typeof(Dictionary<,>));
            if (isDictionary)
            {
                int count = ESBasic.ByteConverter.Parse<int>(buffer, ref offset);

                IDictionary dictionary = null;
                bool hasDictionary = count > -1;
                if (hasDictionary)
                {
                    Type keyType = type.GetGenericArguments()[0];
                    Type valueType = type.GetGenericArguments()[1];
                    // A Dictionary<TKey,TValue> is always built. Keys are added with Add, so a
                    // duplicate or null key decoded from the buffer throws. That exception, like
                    // all others before the try below, is not wrapped.
                    Type dictionaryType = typeof(Dictionary<,>).MakeGenericType(new Type[2] { keyType, valueType });

                    dictionary = (IDictionary)Activator.CreateInstance(dictionaryType);
                    for (int index = 0; index < count; index++)
                    {
                        object key = ReadObject(keyType, buffer, ref offset);
                        object value = ReadObject(valueType, buffer, ref offset);
                        dictionary.Add(key, value);
                    }
                }

                return dictionary;
            }
            
            bool isInterface = type.IsInterface;
            if (isInterface)
            {
                // The writer always puts a name first. A negative value here is the -1 null marker
                // that a null interface value leaves, read on the recursive call made below with
                // the interface type itself.
                int nameLength = ESBasic.ByteConverter.Parse<int>(buffer, ref offset);
                if (nameLength < 0)
                {
                    return null;
                }

                string typeName = string.Empty;
                if (nameLength > 0)
                {
                    typeName = System.Text.Encoding.UTF8.GetString(buffer, offset, nameLength);
                    offset = offset + nameLength;
                }

                // When the name contains one embedded substring, another embedded substring, or
                // failing that a third, is replaced by the first before the type is looked up.
                if (typeName.Contains(Localization.ResourceCipher.ReadEmbeddedString(382)))
                {
                    if (typeName.Contains(Localization.ResourceCipher.ReadEmbeddedString(414)))
                    {
                        typeName = typeName.Replace(Localization.ResourceCipher.ReadEmbeddedString(414), Localization.ResourceCipher.ReadEmbeddedString(382));
                    }
                    else
                    {
                        typeName = typeName.Replace(Localization.ResourceCipher.ReadEmbeddedString(440), Localization.ResourceCipher.ReadEmbeddedString(382));
                    }
                }

                Type actualType = ESBasic.Helpers.TypeHelper.GetTypeByRegularName(typeName);
                // A name that resolves to no type stops decoding with an exception.
                if (actualType == null)
                {
                    throw new Exception(string.Format("SOLTADEX.Net框架【未能识别的对象类型：{0}】。", typeName));
                }

                // The resolved type must be the declared interface or assignable to it; anything
                // else throws rather than being decoded.
                if (actualType != null && !type.IsAssignableFrom(actualType))
                {
                    throw new Exception(string.Format("SOLTADEX.Net框架【未能识别的对象类型：{0}】。", actualType));
                }

                // For a null value the resolved type is the interface itself, so this call reads
                // the following -1 as a name length and returns null. Trace: name "IFoo", then -1,
                // then null.
                object result = ReadObject(actualType, buffer, ref offset);
                return result;
            }

            // Only the custom hook, the array check and ReadValue run inside this try. Their
            // failures are rethrown with the original message, the declared type, the buffer
            // length and the current offset, keeping the original as the inner exception.
            try
            {
                object custom;
                bool isCustom = TryReadCustom(type, buffer, ref offset, out custom);
                if (isCustom)
                {
                    return custom;
                }

                if (type.IsArray)
                {
                    throw new Exception(string.Format("SOLTADEX.Net框架【未能识别的对象类型：{0}】。", type));
                }

                return ReadValue(type, buffer, ref offset);
            }
            catch (Exception ex)
            {
                throw new NM9lZrnpg7gph6esP2.SerializationException(string.Format("协议解析时出错,错误信息:{0}, 源类型:{1}, 源长度={2}, offset={3}。", ex.Message, type, buffer.Length, offset), ex);
            }
        }





        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool TryReadCustom(Type type, byte[] buffer, ref int offset, out object result)
        {
            // The default claims no type, so ReadObject goes on to the array check and ReadValue.
            result = null;
            return false;
        }
        
        
        /// <summary>
        /// Constant result with no state; always returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsEnabled()
        {
            return true;
        }
        
        
        /// <summary>
        /// Constant result with no state; always returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsDisabled()
        {
            return false;
        }
    }
}
