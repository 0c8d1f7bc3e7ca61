namespace ChannelClients
{
	/// <summary>
	/// The contacts part of the client engine, as the engine hands it out (GetContactsManager);
	/// ContactsClients.ContactsClient is it.
	/// </summary>
	internal interface ChannelClientBase
	{
	}
}
