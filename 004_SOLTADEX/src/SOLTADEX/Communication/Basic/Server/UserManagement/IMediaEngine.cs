namespace SOLTADEX.Communication.Basic.Server.UserManagement
{
	/// <summary>
	/// The server engine's contacts controller, as the engine and the capture-device hub use it.
	/// </summary>
	internal interface IMediaEngine
	{
		void NotifyContactOffline(string destUserID, string offlineUserID);
	}
}
