/*
 * Authenticator subclass with no members of its own; the limited login token is passed to the base
 * as its token argument.
 */
using UserService.API;

namespace UserService.Authenticators
{
    public class FacebookLimitedLoginToken : Authenticator
    {
        public FacebookLimitedLoginToken(string clientType, string limitedLoginToken) : base(clientType, limitedLoginToken)
        {
        }
    }
}
