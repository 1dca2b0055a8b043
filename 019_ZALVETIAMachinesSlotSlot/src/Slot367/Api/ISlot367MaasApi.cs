using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.StartGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Api
{
    /// <summary>
    /// The machine's server calls (as 424's): the start, the paid spin, and the
    /// free spins and re-spins, which send the request's guid alone.
    /// </summary>
    public interface ISlot367MaasApi
    {
        Task<Slot367MaasStartGameResponse> StartGameAsync();

        Task<Slot367MaasSpinResponse> SpinAsync(string betToken, string requestGuid);

        Task<Slot367MaasSpinResponse> FreeSpinAsync(string requestGuid);

        Task<Slot367MaasSpinResponse> ReSpinAsync(string requestGuid);
    }
}
