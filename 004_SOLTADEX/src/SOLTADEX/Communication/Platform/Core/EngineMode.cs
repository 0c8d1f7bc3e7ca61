namespace SOLTADEX.Communication.Platform.Core
{
	/// <summary>
	/// How the cluster's server registry picks the server for the next logon. The registry takes turns
	/// among the Normal servers under RoundRobin; under any other value it picks the Normal server with
	/// the fewest online users.
	/// </summary>
	public enum EngineMode
	{
		RoundRobin
	}
}
