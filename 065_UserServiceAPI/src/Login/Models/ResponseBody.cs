/*
 * Plain holder for a session token and a refresh token, with fields named to match the server's.
 */
namespace UserService.API.Login.Models
{
    public class ResponseBody
    {
#pragma warning disable IDE1006, CC0091 // this type should mimic server's one without constraints
        public string sessionToken;
        public string refreshToken;
#pragma warning restore IDE1006, CC0091
    }
}
