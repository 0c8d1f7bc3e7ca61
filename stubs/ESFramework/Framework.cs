// Stand-in: the communication framework's client-side names that 007 calls; written from this tree's calls only.
namespace ESFramework
{
	/// <summary>
	/// The kind of client a request comes from. 004's own SOLTADEX.Communication.Basic.ClientType is still pending
	/// in its project; no member is named by the callers here.
	/// </summary>
	public enum ClientType
	{
	}

	public enum ProgressState
	{
		FAILED
	}

	/// <summary>
	/// Something whose progress a chat item shows (an image being sent, for example).
	/// </summary>
	public interface IProgressObserverable
	{
		ProgressState ProgressState { get; }
	}
}

