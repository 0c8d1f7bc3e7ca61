namespace Messages
{
	/// <summary>
	/// Which way a message to a user goes: Undefined (also Send) tries the user's P2P channel and falls
	/// back to the server; P2POnly (also Byte) goes over the P2P channel or not at all.
	/// </summary>
	internal enum MessageKind
	{
		Undefined = 0,
		Send = Undefined,
		P2POnly = 1,
		Byte = P2POnly
	}
}
