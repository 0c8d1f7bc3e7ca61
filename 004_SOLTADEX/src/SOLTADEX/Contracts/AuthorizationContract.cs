/*
 * Wraps one Authorization value, given to the constructor or assigned later through the settable
 * property.
 */
using SOLTADEX.Passive;

namespace SOLTADEX.Contracts
{
    public class AuthorizationContract
    {
        public AuthorizationContract()
        {
        }

        public AuthorizationContract(Authorization authorization)
        {
            this.Authorization = authorization;
        }

        public Authorization Authorization { get; set; }

    }
}
