/*
 * Immutable pair that tells whether connecting another account is available and which connect type
 * applies. The connect strategies build it from service responses.
 */
using UserService.API.Registration.Models;

namespace UserService
{
    public class ConnectEvaluationResult
    {
        public bool ConnectAvailable { get; }
        public ConnectType ConnectType { get; }

        public ConnectEvaluationResult(bool connectAvailable, ConnectType connectType)
        {
            ConnectAvailable = connectAvailable;
            ConnectType = connectType;
        }
    }
}
