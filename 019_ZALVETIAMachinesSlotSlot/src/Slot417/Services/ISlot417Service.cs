/*
 * Matches ISlot417MaasApi method for method and in every response type, except that spin takes a
 * long bet value instead of a bet token; start, free spin and respin keep the same parameters.
 */
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.StartGame;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Services
{
    public interface ISlot417Service
    {
        Task<Slot417MaasStartGameResponse> StartGameAsync();

        Task<Slot417MaasSpinResponse> SpinAsync(long spinBet, string requestGuid);

        Task<Slot417MaasFreeSpinResponse> FreeSpinAsync(string requestGuid);

        Task<Slot417MaasReSpinResponse> ReSpinAsync(string requestGuid);
    }
}
