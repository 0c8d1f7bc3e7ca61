/*
 * Carries a list of user IDs.
 */
using System.Collections.Generic;

namespace SOLTADEX.Communication.Plus.Application.Basic
{
	public class ResUsersContract
	{
		private List<string> userList;

		public List<string> UserList
		{
			get
			{
				return userList;
			}
			set
			{
				userList = value;
			}
		}

		public ResUsersContract()
		{
		}

		public ResUsersContract(List<string> users)
		{
			// This new list is replaced at once, so UserList ends up as the caller's own list
			// instance, or null if users is null.
			userList = new List<string>();
			userList = users;
		}
	}
}
