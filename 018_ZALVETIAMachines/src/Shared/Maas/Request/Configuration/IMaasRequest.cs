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

        Task<object> ExecuteAsync(object dto);
    }
}
