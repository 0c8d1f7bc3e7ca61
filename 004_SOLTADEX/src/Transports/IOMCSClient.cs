using InformationHandling;
using SOLTADEX.Communication.Plus.Application.Basic;

namespace Transports
{
	/// <summary>
	/// The client engine's life: log on as a user (the information handler gets what users send him),
	/// who that user is, and close.
	/// </summary>
	internal interface IOMCSClient
	{
		LogonResponse Initialize(string userID, string password, string svrAddr, int port, IConnectionHost informationHandler);

		string CurrentUserID { get; }

		void Close();
	}
}
