/*
 * Takes only a client type; the base Authenticator receives null as its token.
 */
using UserService.API;

namespace UserService.Authenticators
{
    public class InstallationToken : Authenticator
    {
        public InstallationToken(string clientType) : base(clientType, null)
        {
        }
    }
}
