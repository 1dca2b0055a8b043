using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Maas.Request.Configuration
{
    /// <summary>
    /// One route's request: sends the request body to the server and answers what the route hands
    /// back (the route's model, or the engine's response when it is adapted).
    /// </summary>
    public interface IMaasRequest
    {
        string Route { get; }

        /// <summary>
        /// The route the server named next in this route's last answer (null before one).
        /// </summary>
        string NextRoute { get; }

        Task<object> ExecuteAsync(object dto, CancellationToken token = default);

        /// <summary>An answer of this route's kind got outside its request, handled as its own answer.</summary>
        bool TryProcess(object response, out object result);
    }
}
