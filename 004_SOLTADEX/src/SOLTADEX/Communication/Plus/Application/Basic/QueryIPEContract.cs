/*
 * Carries the user ID for a query, set through the constructor or the property.
 */
namespace SOLTADEX.Communication.Plus.Application.Basic
{
	public class QueryIPEContract
	{
		/// <summary>
		/// Leaves UserID null.
		/// </summary>
		public QueryIPEContract()
		{
		}

		public QueryIPEContract(string userID)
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
