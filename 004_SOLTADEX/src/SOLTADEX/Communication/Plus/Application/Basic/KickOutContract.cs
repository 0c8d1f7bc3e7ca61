/*
 * Names the user to be kicked out, set either through the constructor or the property.
 */
namespace SOLTADEX.Communication.Plus.Application.Basic
{
	public class KickOutContract
	{
		/// <summary>
		/// Leaves UserBeKickedOut null.
		/// </summary>
		public KickOutContract()
		{
		}

		public KickOutContract(string userBeKickedOut)
		{
			this.UserBeKickedOut = userBeKickedOut;
		}

		private string userBeKickedOut;

		public string UserBeKickedOut
		{
			get
			{
				return userBeKickedOut;
			}
			set
			{
				userBeKickedOut = value;
			}
		}
	}
}
