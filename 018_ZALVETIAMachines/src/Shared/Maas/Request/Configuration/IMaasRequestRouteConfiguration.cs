using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Maas.Request.Configuration
{
    /// <summary>
    /// The requests of a machine's routes, by the route's name.
    /// </summary>
    public interface IMaasRequestRouteConfiguration
    {
        /// <summary>
        /// The route the server named next in the last answer of any route (null before one).
        /// </summary>
        string NextRoute { get; }

        bool HasRoute(string route);

        /// <summary>The route's request; where the token is cancelled while it is out, nothing of its answer is handled.</summary>
        Task<object> ExecuteAsync(string route, object dto, CancellationToken token = default);
    }
}
