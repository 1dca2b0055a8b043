/*
 * Session and refresh tokens returned by mobile login and refresh.
 */
namespace UserService.API.Login.Models
{
    public class LoginResponse
    {
        public Token SessionToken;
        public Token RefreshToken;
    }
}
