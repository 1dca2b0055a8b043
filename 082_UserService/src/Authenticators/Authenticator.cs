/*
 * Base for authenticators that hold a client type and an access token, and hash both with the
 * concrete type name.
 */
using ClientLibraries.Common.Extensions;

namespace UserService.Authenticators
{
    public abstract class Authenticator : IAuthenticator
    {
        public string Token { get; }
        public string ClientType { get; }

        protected Authenticator(string clientType, string accessToken)
        {
            Token = accessToken;
            ClientType = clientType;
        }


        /// <summary>
        /// Combines the type name, client type and token hashes with the multiply-by-397-then-xor
        /// pattern; a null client type or token adds 0.
        /// </summary>
        public int GetPersistentHash()
        {
            return ((GetType().Name.GetPersistentHash() * 397 ^ (ClientType?.GetPersistentHash() ?? 0)) * 397) ^
                   (Token?.GetPersistentHash() ?? 0);
        }
    }
}
