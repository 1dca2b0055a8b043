/*
 * Login credential exposing a token, a client type and an int persistent hash.
 */
namespace UserService
{
    public interface IAuthenticator
    {
        string Token { get; }
        string ClientType { get; }
        int GetPersistentHash();
    }
}
