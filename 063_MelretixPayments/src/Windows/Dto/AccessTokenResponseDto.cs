/*
 * Deserialization target for the access token reply. WindowsPaymentsApiService copies accessToken
 * into WindowsAccessToken.
 */
namespace Melretix.Payments.Windows.Dto
{
    internal class AccessTokenResponseDto
    {
        public string accessToken;
    }
}
