// Stand-in: the licence dongle (sdog.so / sdog2.so). No dongle is read here, so no key is ever found on one.
namespace DongleLicensing
{
	internal static class DongleAccess
	{
		/// <summary>
		/// Looks for the dongle of the licence id; the message says why it was not found.
		/// </summary>
		internal static bool TryGetKey(string licenseId, out string message)
		{
			message = "no licence dongle is present";
			return false;
		}
	}
}
