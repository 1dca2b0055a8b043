/*
 * Body for the v2 signed-request connect call, holding the signed request.
 */
namespace UserService.API.Registration.Facebook.Models
{
    internal class SignedRequestConnectRequestBody
    {
        public string facebookSignedRequest;
    }
}
