/*
 * Turns objects into a byte layout and back, by reflecting over their declared types. Serialize
 * and Deserialize are the entry points. WriteObject and ReadObject hold matching type switches and
 * recurse into dictionary entries, list items and interface-typed values, with one offset threaded
 * through each read. Null strings, byte arrays, dictionaries and lists are written as a length or
 * count of -1. Types not handled here go first to the overridable Try*Extension hooks, and then to
 * the abstract WriteObjectBody/ReadObjectBody that subclasses supply.
 */
using System; using System.Collections; using System.Collections.Generic; using System.Diagnostics; using System.Diagnostics.CodeAnalysis; using System.Drawing; using System.IO; using System.Net; using System.Runtime.CompilerServices; using System.Text; using ESBasic; using SOLTADEX.Communication.Basic; using ESBasic.Helpers;
using Resources; using System.Runtime.Serialization;
namespace Serialization{
/// <summary>
///another serializer.
/// </summary>
internal abstract class ObjectSerializer:SerializerBase
{
/// <summary>
/// Subclasses write types that no built-in branch or write extension handles. Array types are
/// rejected before this is called.
/// </summary>
protected abstract void WriteObjectBody(Type type, object obj, MemoryStream stream);
/// <summary>
/// Must read exactly the bytes that WriteObjectBody wrote and advance offset past them, because
/// reading goes on from that offset.
/// </summary>
protected abstract object ReadObjectBody(Type type, byte[] bytes, ref int offset);
[MethodImpl(MethodImplOptions.NoInlining)]
public byte[] Serialize<T>(T obj)
{
// The static type T picks the layout, not obj's runtime type. An interface T therefore writes a
// type-name prefix, and a base-class T writes only the base layout.
Type type=typeof(T);
return Serialize(type,(object)obj);
}
[MethodImpl(MethodImplOptions.NoInlining)]
public byte[] Serialize(Type type,object obj)
{
// Each call uses a fresh stream, so the returned array holds only this object's bytes.
MemoryStream memoryStream=new MemoryStream();
WriteObject(memoryStream,type,obj);
return memoryStream.ToArray();
}
[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected void WriteObject(MemoryStream stream,Type type,object obj)
{
// Nothing is written for object or for types whose full name starts with the decoded prefix.
// ReadObject skips the same types and returns null, so both sides stay aligned.
if(type == typeof(object))
return;

if(type.FullName.StartsWith(ResourceStringDecoder.DecodeResourceString(140)))
return;

if(type == typeof(IPEndPoint))
{
if(obj != null)
{
// An IPEndPoint is wrapped in AgileIPE and written as that type. ReadObject unwraps it again.
obj=new AgileIPE((IPEndPoint)obj);
}
type=typeof(AgileIPE);
}

if(ESBasic.ByteConverter.SupportType(type))
{
byte[] bytes=ESBasic.ByteConverter.ToBytes(type, obj);
stream.Write(bytes, 0, bytes.Length);
}
else if(type == typeof(string))
{
if(obj==null)
{
// A -1 length marks null. Zero stands for an empty string, which reads back as string.Empty. For
// example, "ab" gives a 4-byte length of 2 and then 2 bytes, 6 in all.
stream.Write(ESBasic.ByteConverter.ToBytes<int>(-1), 0, 4);
}
else
{
string sourceString=obj.ToString();
byte[] bytes=System.Text.Encoding.UTF8.GetBytes(sourceString);
stream.Write(ESBasic.ByteConverter.ToBytes<int>(bytes.Length), 0, 4);
stream.Write(bytes, 0, bytes.Length);
}
}
else if(type == typeof(Rectangle))
{
// Four Int32 values in BitConverter's machine byte order, 16 bytes, read back in the same X, Y,
// Width, Height order.
Rectangle rectangle=(Rectangle)obj;
byte[] buffer = BitConverter.GetBytes(rectangle.X);
byte[] buffer2 = BitConverter.GetBytes(rectangle.Y);
byte[] buffer3 = BitConverter.GetBytes(rectangle.Width);
byte[] buffer4 = BitConverter.GetBytes(rectangle.Height);
stream.Write(buffer, 0, 4);
stream.Write(buffer2, 0, 4);
stream.Write(buffer3, 0, 4);
stream.Write(buffer4, 0, 4);
}
else if(type == typeof(Color))
{
Color color=(Color)obj;
byte[] buffer = BitConverter.GetBytes((short)color.A);
byte[] buffer2 = BitConverter.GetBytes((short)color.R);
byte[] bytes= BitConverter.GetBytes((short)color.G);
byte[] buffer4 = BitConverter.GetBytes((short)color.B);
// Only the first byte of each two-byte value is written. On a little-endian machine that is the
// component itself, so the colour takes 4 bytes, in the A, R, G, B order that FromArgb reads.
stream.Write(buffer,0, 1);
stream.Write(buffer2,0, 1);
stream.Write(bytes, 0, 1);
stream.Write(buffer4,0, 1);
}
else if(type == typeof(byte[]))
{
if(obj==null)
{
stream.Write(ESBasic.ByteConverter.ToBytes<int>(-1), 0, 4);
}
else
{
byte[] buffer=(byte[])obj;
stream.Write(ESBasic.ByteConverter.ToBytes<int>(buffer.Length), 0, 4);
stream.Write(buffer, 0, buffer.Length);
}
return;
}
else if(type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.Dictionary<,>)
|| type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IDictionary<,>)))
{
if(obj == null)
stream.Write(ESBasic.ByteConverter.ToBytes<int>(-1), 0, 4);
else
{
// Each entry is written as its key, then its value, after a 4-byte count. Key and Value are read
// through reflection by their decoded property names.
ICollection collection=(ICollection)obj;
Type keyType=type.GetGenericArguments()[0];
Type valueType=type.GetGenericArguments()[1];
byte[] buffer = ESBasic.ByteConverter.ToBytes<int>(collection.Count);
stream.Write(buffer, 0, 4);
foreach(object pair in collection)
{
object key=ESBasic.Helpers.ReflectionHelper.GetProperty(pair, ResourceStringDecoder.DecodeResourceString(174));
object value=ESBasic.Helpers.ReflectionHelper.GetProperty(pair, ResourceStringDecoder.DecodeResourceString(184));
this.WriteObject(stream,keyType,key);
this.WriteObject(stream,valueType,value);
}
}
}
else if(type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)
|| type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>)))
{
if(obj == null)
stream.Write(ESBasic.ByteConverter.ToBytes<int>(-1), 0, 4);
else
{
// Items are written with the declared item type, not each item's runtime type, after a 4-byte
// count.
Type itemType=type.GetGenericArguments()[0];
IList list=(IList)obj;
byte[] buffer = ESBasic.ByteConverter.ToBytes<int>(list.Count);
stream.Write(buffer, 0, 4);
foreach(object item in list)
this.WriteObject(stream,itemType,item);
}
}
else if(type.IsInterface)
{
// The runtime type name is written before the value, so the reader can rebuild the concrete type.
// For a null value the interface's own name is written, followed by -1. On reading, the nested
// interface read takes that -1 as a null marker.
Type realType=obj==null ? type : obj.GetType();
string realTypeName=ESBasic.Helpers.TypeHelper.GetTypeRegularName(realType);
byte[] bytes=System.Text.Encoding.UTF8.GetBytes(realTypeName);
stream.Write(ESBasic.ByteConverter.ToBytes<int>(bytes.Length), 0, 4);
stream.Write(bytes, 0, bytes.Length);
if(obj==null)
{
stream.Write(ESBasic.ByteConverter.ToBytes<int>(-1), 0, 4);
}
else
{
this.WriteObject(stream, realType, obj);
}
}
else
{
// The extension gets the first chance at any type not handled above. Only after it declines are
// arrays other than byte[] rejected.
bool flag=this.TryWriteExtension(stream, type, obj);
if(flag)
return;

if(type.IsArray)
throw new Exception(string.Format(ResourceStringDecoder.DecodeResourceString(198), type));

this.WriteObjectBody(type, obj, stream);
}
}

[MethodImpl(MethodImplOptions.NoInlining)]
protected virtual bool TryWriteExtension(MemoryStream stream,Type type,object obj)
{
// By default nothing is handled. Overrides return true after writing to claim a type.
return false;
}

[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
public T Deserialize<T>(byte[] bytes,int index)
{
Type type=typeof(T);
if(bytes == null)
throw new NullReferenceException(string.Format(ResourceStringDecoder.DecodeResourceString(288), type));
// The index is copied, so the read advances only a local offset.
int offset=index;
return (T)this.ReadObject(type, bytes, ref offset);
}

[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
protected object ReadObject(Type type,byte[] bytes,ref int offset)
{
object obj=null;
// The loop never runs more than once. Every branch ends in break, a throw or the final break, so
// break acts as an early exit to the return.
while(true)
{
if(type == typeof(object))
{
break;
}

if(type.FullName.StartsWith(ResourceStringDecoder.DecodeResourceString(140)))
{
break;
}

if(type == typeof(IPEndPoint))
{
AgileIPE result=(AgileIPE)this.ReadObject(typeof(AgileIPE), bytes, ref offset);
if(result==null)
{
obj=null;
break;
}

obj=result.IPEndPoint;
break;
}
else if(ByteConverter.SupportType(type))
{
obj=ByteConverter.Parse(type, bytes, ref offset);
break;
}
else if(type == typeof(string))
{
int count = ByteConverter.Parse<int>(bytes, ref offset);
// Negative counts give null, zero gives string.Empty, and positive counts consume that many UTF-8
// bytes.
if(count==0)
obj=string.Empty;
else if(count>0)
{
obj=System.Text.Encoding.UTF8.GetString(bytes, offset, count);
offset=offset+count;
}
else
obj=null;

break;
}
else if(type == typeof(Rectangle))
{
int x=BitConverter.ToInt32(bytes, offset);
offset=offset+4;
int y=BitConverter.ToInt32(bytes, offset);
offset=offset+4;
int width=BitConverter.ToInt32(bytes, offset);
offset=offset+4;
int height=BitConverter.ToInt32(bytes, offset);
offset=offset+4;
obj=new Rectangle(x,y,width,height);
break;
}
else if(type == typeof(Color))
{
Color result=Color.FromArgb(bytes[offset],bytes[(offset+1)],bytes[(offset+2)],bytes[(offset+3)]);
offset=offset+4;
obj=result;
break;
}
else if(type == typeof(byte[]))
{
int len=ByteConverter.Parse<int>(bytes, ref offset);
byte[] array1=null;

// Any negative length, not only -1, gives null. Zero gives an empty array.
if(len>-1)
{
array1=new byte[len];
Buffer.BlockCopy(bytes,offset,array1,0,len);
offset=offset+len;
}

obj=array1;
break;
}
else if(type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.Dictionary<,>)
|| type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IDictionary<,>)))
{
int count = ByteConverter.Parse<int>(bytes, ref offset);
if(count > -1)
{
Type keyType=type.GetGenericArguments()[0];
Type valueType=type.GetGenericArguments()[1];
// Both Dictionary and IDictionary read back as a concrete Dictionary. Add throws on duplicate
// keys.
Type newType=typeof(System.Collections.Generic.Dictionary<,>).MakeGenericType(new Type[]{keyType, valueType});

IDictionary dic=(IDictionary)Activator.CreateInstance(newType);
for(int i=0; i<count;i++)
{
object key=this.ReadObject(keyType, bytes, ref offset);
object value=this.ReadObject(valueType, bytes, ref offset);
dic.Add(key,value);
}
obj=dic;
}
else
{
obj=null;
}
}
else if(type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)
|| type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>)))
{
int count = ByteConverter.Parse<int>(bytes, ref offset);
if(count > -1)
{
Type item=type.GetGenericArguments()[0];
// Both List and IList read back as a concrete List of the item type.
Type listType = typeof(System.Collections.Generic.List<>).MakeGenericType(new Type[] { item });
IList list = (IList)Activator.CreateInstance(listType);
for (int i = 0; i < count; i++)
{
list.Add(this.ReadObject(item, bytes, ref offset));
}
obj=list;
}
else
{
obj=null;
}
}
else if(type.IsInterface)
{
int count = ByteConverter.Parse<int>(bytes, ref offset);
if(count < 0)
{
obj=null;
break;
}
string typeName=string.Empty; 
if(count > 0)
{
typeName=System.Text.Encoding.UTF8.GetString(bytes, offset, count);
offset=offset+count;
}
// If the stored name lacks one decoded marker, one decoded substring is replaced with that marker
// before the type is looked up.
if(!typeName.Contains(ResourceStringDecoder.DecodeResourceString(382)))
{
if(typeName.Contains(ResourceStringDecoder.DecodeResourceString(414)))
{
typeName=typeName.Replace(ResourceStringDecoder.DecodeResourceString(414),ResourceStringDecoder.DecodeResourceString(382));
}
else
{
typeName=typeName.Replace(ResourceStringDecoder.DecodeResourceString(440),ResourceStringDecoder.DecodeResourceString(382));
}
}
Type realType=ESBasic.Helpers.TypeHelper.GetTypeByRegularName(typeName); 
// The resolved type must exist and implement the declared interface, or reading stops with an
// exception.
if(realType == null || !type.IsAssignableFrom(realType))
throw new Exception(string.Format("Type {0} is not assignable to {1}.", typeName, type));
obj=this.ReadObject(realType, bytes, ref offset);
break;
}
else
{
try
{
bool flag=this.TryReadExtension(type,bytes,ref offset,out obj);
if(flag)
break;

if(type.IsArray)
throw new Exception(string.Format(ResourceStringDecoder.DecodeResourceString(198), type));

obj=this.ReadObjectBody(type, bytes, ref offset);
}
catch(Exception e)
{
// Any failure in the extension, the array check or ReadObjectBody is wrapped with the message, the
// type, the buffer length and the current offset.
throw new SerializationException(string.Format(ResourceStringDecoder.DecodeResourceString(454), e.Message, type, bytes.Length, offset),e);
}
}
break;
}

return obj;
}

[MethodImpl(MethodImplOptions.NoInlining)]
protected virtual bool TryReadExtension(Type type,byte[] bytes,ref int offset,out object obj)
{
// By default nothing is read. Overrides set obj, advance offset and return true to claim a type.
obj=null;
return false;
}
}
}
