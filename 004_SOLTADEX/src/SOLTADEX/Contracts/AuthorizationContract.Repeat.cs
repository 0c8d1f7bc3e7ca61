/*
 * Wraps one Authorization value so it can be sent as a contract object.
 */
namespace SOLTADEX.Contracts
{
    public class AuthorizationContract
    {
        public Authorization Authorization { get; set; }
    }
}
