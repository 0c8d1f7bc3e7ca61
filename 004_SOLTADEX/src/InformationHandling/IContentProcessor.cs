namespace InformationHandling
{
	/// <summary>
	/// Takes customised information and queries addressed to a user who is not online (for example a
	/// capture device that the server speaks for).
	/// </summary>
	internal interface IContentProcessor
	{
		void ProcessInformation(string sourceID, string destID, int informationType, byte[] info);

		byte[] ProcessQuery(string sourceID, string destID, int informationType, byte[] query);
	}
}
