/*
 * Request body holding the one access token that ConnectAsync posts to the connect endpoint.
 */
namespace UserService.API.Registration.ElleZo.Models
{
    internal class ConnectRequestBody
    {
#pragma warning disable 649
        public string oneAccessToken;
#pragma warning restore 649
    }
}
