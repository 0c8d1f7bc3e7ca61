// Stand-in: where the licence's CD key (licence id hash and expiry) is kept. No key is kept here, so there is
// none to read and the CD-key check refuses.
namespace ConnectionServer
{
	internal static class TimeHelper
	{
		internal static string GetCdKey()
		{
			return null;
		}
	}
}
