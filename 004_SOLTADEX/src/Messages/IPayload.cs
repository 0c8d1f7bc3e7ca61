namespace Messages
{
	/// <summary>
	/// The body of a packet: its size in bytes, and writing itself into a buffer at an offset.
	/// </summary>
	internal interface IPayload
	{
		int GetSize();

		void WriteTo(byte[] buffer, int offset);
	}
}
