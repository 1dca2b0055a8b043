/*
 * Authenticator subclass whose constructor passes the client type and external token straight to
 * the base.
 */
using UserService.API;

namespace UserService.Authenticators
{
    public class ExternalToken : Authenticator
    {
        public ExternalToken(string clientType, string externalToken) : base(clientType, externalToken)
        {
        }
    }
}
