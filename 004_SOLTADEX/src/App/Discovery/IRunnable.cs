namespace App.Discovery
{
	/// <summary>
	/// The sending half of a file service: offers a file to a user and gives back the ID of the
	/// transfer; the file goes out once the user accepts.
	/// </summary>
	internal interface IRunnable
	{
		void BeginSendFile(string destUserID, string filePath, string comment, out string fileID);
	}
}
