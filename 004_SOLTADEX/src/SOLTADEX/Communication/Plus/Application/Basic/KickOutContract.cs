namespace SOLTADEX.Communication.Plus.Application.Basic
{
	/// <summary>
	/// Names the user to be kicked out; null until set.
	/// </summary>
	public class KickOutContract
	{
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
