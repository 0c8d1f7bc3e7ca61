/// <summary>
/// How a connection carries messages. Tcp (also named Default, TCP, Binary and Stream, and the default value)
/// carries binary messages with the BeaconMessageType header over TCP, which server and client both
/// choose; Text (also StreamSocket and Xml) carries text messages.
/// </summary>
public enum ConnectionMode
{
	Tcp = 0,
	Default = Tcp,
	TCP = Tcp,
	Binary = Tcp,
	Stream = Tcp,
	Text = 1,
	StreamSocket = Text,
	Xml = Text
}
