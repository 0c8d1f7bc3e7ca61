namespace SOLTADEX.Communication.Plus.Application.Basic
{
	/// <summary>
	/// Carries the user whose presence is queried; null until set.
	/// </summary>
	public class QueryOnlineContract
	{
		private string userID;

		public string UserID
		{
			get
			{
				return userID;
			}
			set
			{
				userID = value;
			}
		}
	}
}
