using ESBasic;

/// <summary>
/// Messages with a tag between users, in either engine: a message arrives with its sender, type,
/// body and tag, and one is sent to a user (split into packages of at most the given length).
/// </summary>
internal interface IMessagingConnection
{
	event CbGeneric<string, int, byte[], string> MessageReceived;

	void SendMessage(string receiver, int messageType, byte[] message, string tag);

	void SendMessage(string receiver, int messageType, byte[] message, string tag, int maximumPackageLength);
}
