using System.Collections.Generic;

namespace DynamicGroupServer
{
	/// <summary>
	/// Groups an outside directory puts a user in, beside the ones he joined.
	/// </summary>
	internal interface IMemberDirectory
	{
		List<string> GetGroupsOfMember(string userID);
	}
}
