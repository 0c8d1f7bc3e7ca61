namespace Serialization
{
	/// <summary>
	/// The contract serializer as callers hold it: PropertySerialization.Serializer.GetInstance() returns it.
	/// </summary>
	internal interface SerializerBase
	{
		byte[] Serialize<T>(T obj);

		T Deserialize<T>(byte[] bytes, int index);
	}
}
