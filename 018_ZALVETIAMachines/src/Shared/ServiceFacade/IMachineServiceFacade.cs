using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Shared.ServiceFacade
{
    /// <summary>A machine's feature requests to the server; the host hands in its implementation.</summary>
    public interface IMachineServiceFacade
    {
        /// <summary>Sends a scatter selection and gives the server's message converted to the machine's response.</summary>
        Task<TResponse> GetScatterAsync<TMessage, TResponse>(ScatterRequestParams requestParams, CancellationToken token);
    }
}
