namespace InformationHandling
{
	/// <summary>
	/// The application's handler of customised information that the server engine hands each message to:
	/// one-way information, and queries that return a reply.
	/// </summary>
	internal interface IConnectionHost
	{
		void HandleInformation(string sourceID, int informationType, byte[] info);

		byte[] HandleQuery(string sourceID, int informationType, byte[] info);
	}
}
