/*
 * Matches ISlot424MaasApi method for method and in every response type, except that spin takes a
 * long bet value instead of a bet token; start, free spin and respin keep the same parameters.
 */
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Services
{
    public interface ISlot424Service
    {
        Task<Slot424MaasStartGameResponse> StartGameAsync();

        Task<Slot424MaasSpinResponse> SpinAsync(long spinBet, string requestGuid);

        Task<Slot424MaasFreeSpinResponse> FreeSpinAsync(string requestGuid);

        Task<Slot424MaasReSpinResponse> ReSpinAsync(string requestGuid);
    }
}
