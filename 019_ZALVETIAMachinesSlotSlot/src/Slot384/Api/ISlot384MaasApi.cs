using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot384.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot384.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Api
{
    /// <summary>
    /// Slot384's server calls: the start (424's answer), a spin at a bet
    /// token, a free spin and the choice of a free spins' mode.
    /// </summary>
    public interface ISlot384MaasApi
    {
        Task<Slot424MaasStartGameResponse> StartGameAsync();

        Task<Slot384MaasSpinResponse> SpinAsync(string betToken, string requestGuid);

        Task<Slot384MaasFreeSpinResponse> FreeSpinAsync(string requestGuid);

        Task<Slot384MaasSelectFreeSpinModeResponse> SelectFreeSpinModeAsync(int freeSpinsModeId, string requestGuid);
    }
}
