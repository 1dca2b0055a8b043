/*
 * Public result of GetAccessTokenAsync, holding the token string from the reply DTO.
 */
namespace Melretix.Payments.Windows
{
    public class WindowsAccessToken
    {
        public string AccessToken { get; set; }
    }
}
