/*
 * Contract for obtaining and renewing a session on an endpoint, exposing the transport settings
 * from the last response that carried them.
 */
using System.Threading;
using System.Threading.Tasks;

using Nucleus.Dto;
using Nucleus.Endpoint;

namespace Nucleus.Authorization
{
    public interface IAuthorizationService
    {
        TransportSettings[] TransportsSettings { get; }
        Task<IConnectionEndpoint> Authorize(IConnectionEndpoint endpoint, CancellationToken cancellationToken);
        Task<IConnectionEndpoint> ProlongSession(IConnectionEndpoint endpoint, CancellationToken cancellationToken);
    }
}
