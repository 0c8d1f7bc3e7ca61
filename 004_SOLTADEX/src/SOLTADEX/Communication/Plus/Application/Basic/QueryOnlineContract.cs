/*
 * Carries the ID of the user whose online state is queried, set through either constructor or
 * property.
 */
namespace SOLTADEX.Communication.Plus.Application.Basic
{
	public class QueryOnlineContract
	{
		public QueryOnlineContract()
		{
		}

		public QueryOnlineContract(string userID)
		{
			this.UserID = userID;
		}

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
