/*
 * Response model with one string field, connectResult, for the outcome of a connect call.
 */
namespace UserService.API.Registration.Models
{
    public class ConnectResponse
    {
#pragma warning disable 649
        public string connectResult;
#pragma warning restore 649
    }
}
