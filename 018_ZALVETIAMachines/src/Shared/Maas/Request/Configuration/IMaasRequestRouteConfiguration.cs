using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.Maas.Request.Configuration
{
    /// <summary>
    /// The requests of a machine's routes, by the route's name.
    /// </summary>
    public interface IMaasRequestRouteConfiguration
    {
        bool HasRoute(string route);

        Task<object> ExecuteAsync(string route, object dto);
    }
}
