namespace SOLTADEX.Communication.Plus.Application.Basic
{
	/// <summary>
	/// Carries the user whose endpoint is queried; null until set.
	/// </summary>
	public class QueryIPEContract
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
