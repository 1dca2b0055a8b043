using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;

namespace ZALVETIA.Machines.Shared.Maas.Services
{
    /// <summary>
    /// The bets of the machine from the server, and a spin's bet as the token the server gave for it.
    /// </summary>
    public interface IMaasBetService
    {
        Task<MaasBetDto> GetBetsWithCacheAsync(bool useCache);

        Task<string> GetBetTokenAsync(long bet);
    }
}
