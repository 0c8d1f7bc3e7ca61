/*
 * Serves online-user queries by delegating to an injected registry, which SetServerClient must
 * supply before any query.
 */
using System.Collections.Generic;
namespace UserProviders
{
	internal class OnlineUserService : ServiceContracts.IOnlineUserService
	{
		private ServerClients.IOnlineUserRegistry serverClient;

		public void SetServerClient(ServerClients.IOnlineUserRegistry registry)
		{
			serverClient = registry;
		}

		public List<string> GetOnlineUsers(string requester)
		{
			return serverClient.GetOnlineUserList();
		}

		public List<string> GetOnlineUsersFor(string groupID)
		{
			// Only the group ID equal to this decoded resource string gets the full online list;
			// any other ID yields a new empty list.
			if (groupID == Resources.ResourceStringDecoder.DecodeResourceString(22788))
			{
				return serverClient.GetOnlineUserList();
			}
			return new List<string>();
		}

		public void UcvGiaVEeve(string userID)
		{
		}
	}
}
