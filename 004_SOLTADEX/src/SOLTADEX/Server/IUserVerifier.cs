namespace SOLTADEX.Server
{
    public interface IUserVerifier
    {
        bool VerifyUser(string userID, string password);
    }
}
