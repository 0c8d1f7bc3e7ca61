// Stand-in: the licence web service the monitors ask (start, authorization, time, error reports). There is none
// to reach, and a licence service stand-in refuses: every request is answered false. It never throws, since the
// monitors read a failed call as "service unreachable" and AuthorizationMonitor counts that as authorized.
namespace RemoteCalls
{
	internal static class RemoteCaller
	{
		internal static object SendRequest(string address, string method, object[] args)
		{
			return false;
		}
	}
}
