/// <summary>
/// How a message or blob travels: by the server or a P2P channel, for speed or safety, and what to do
/// when the P2P channel is closed.
/// </summary>
public enum DeliveryMode
{
	None,
	Speed,
	Safe,
	DoubleChannel,
	P2PChannel,
	ServerRelay,
	IfClosedUsePost,
	IfClosedUseSend
}
