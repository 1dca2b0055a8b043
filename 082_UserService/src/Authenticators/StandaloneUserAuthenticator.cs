/*
 * Authenticator built from a client type alone, with null supplied as the base token argument.
 */
using UserService.API;

namespace UserService.Authenticators
{
    public class StandaloneUserAuthenticator : Authenticator
    {
        public StandaloneUserAuthenticator(string clientType) : base(clientType, null)
        {
        }
    }
}
