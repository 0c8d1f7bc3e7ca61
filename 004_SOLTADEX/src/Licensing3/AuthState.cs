namespace Licensing3
{
	/// <summary>
	/// How a licence is held: bound to a dongle, or allowed to run offline for a time.
	/// </summary>
	internal enum AuthState
	{
		DeviceBoundReported,
		DeviceBound,
		OfflineLimited,
		OfflineReported
	}
}
