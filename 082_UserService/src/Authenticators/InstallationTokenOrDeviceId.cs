/*
 * Accepts just a client type and passes null as the token to the Authenticator base.
 */
using UserService.API;

namespace UserService.Authenticators
{
    public class InstallationTokenOrDeviceId : Authenticator
    {
        public InstallationTokenOrDeviceId(string clientType) : base(clientType, null)
        {
        }
    }
}
