/*
 * Carries one online flag, false until set.
 */
namespace SOLTADEX.Communication.Plus.Application.Basic
{
	public class ResOnlineContract
	{
		private bool online;

		public bool Online
		{
			get
			{
				return online;
			}
			set
			{
				online = value;
			}
		}
	}
}
