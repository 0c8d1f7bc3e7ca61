namespace App.Discovery
{
	/// <summary>
	/// The sending side of a file service, as the courseware handler reaches it.
	/// </summary>
	internal interface IRunnable
	{
		/// <summary>
		/// Offers the file to the user; its bytes go once the user accepts. projectID names the
		/// transfer in every later message.
		/// </summary>
		void BeginSendFile(string destUserID, string filePath, string comment, out string projectID);
	}
}
