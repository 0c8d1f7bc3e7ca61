namespace InformationHandling
{
	/// <summary>
	/// Users the application keeps online although they have no connection of their own (for example
	/// capture devices the server speaks for).
	/// </summary>
	internal interface IUserOnlineService
	{
		bool IsUserOnline(string userID);
	}
}
