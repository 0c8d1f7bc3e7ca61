/*
 * Logon response contract that adds no members of its own. Its second constructor passes all five
 * arguments unchanged to LogonFullResponse.
 */
namespace SOLTADEX.Communication.Plus.Application.Basic
{
	public class ResLogonContract : LogonFullResponse
	{
		public ResLogonContract()
		{
		}

		public ResLogonContract(LogonResult result, string failureCause, bool P2P, bool group, bool useAsP2PServer)
			: base(result, failureCause, P2P, group, useAsP2PServer)
		{
		}
	}
}
