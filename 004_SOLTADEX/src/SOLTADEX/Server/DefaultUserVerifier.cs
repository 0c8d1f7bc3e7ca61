/*
 * Credential check that accepts every user ID and password.
 */
namespace SOLTADEX.Server
{
	public class DefaultUserVerifier : IUserVerifier
	{
		public bool VerifyUser(string userID, string password)
		{
			return true;
		}
	}
}
