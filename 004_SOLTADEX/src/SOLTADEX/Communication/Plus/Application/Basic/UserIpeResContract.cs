/*
 * Carries an IP string and an integer port, null and zero until assigned.
 */
namespace SOLTADEX.Communication.Plus.Application.Basic
{
	public class UserIpeResContract
	{
		private string ip;

		private int port;

		public string IP
		{
			get
			{
				return ip;
			}
			set
			{
				ip = value;
			}
		}

		public int Port
		{
			get
			{
				return port;
			}
			set
			{
				port = value;
			}
		}
	}
}
