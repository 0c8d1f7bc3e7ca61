namespace SOLTADEX.Communication.Basic
{
	/// <summary>
	/// The body type of a message that carries only its header (it is always sent as null).
	/// </summary>
	public class ContactMessage
	{
	}
}
