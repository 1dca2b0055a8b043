/*
 * Result of a connect evaluation: a flag for whether a connect is available, and its ConnectType.
 */
namespace UserService.API.Registration.Models
{
    public class ConnectEvaluationResponse
    {
#pragma warning disable 649
        public bool connectAvailable;
        public ConnectType connectType;
#pragma warning restore 649
    }
}
