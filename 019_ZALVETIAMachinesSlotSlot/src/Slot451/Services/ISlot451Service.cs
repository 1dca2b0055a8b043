/*
 * Matches ISlot451MaasApi method for method and in every response type, except that spin takes a
 * long bet value instead of a bet token; free spin, respin and the mini game with its request GUID
 * and choice string keep the same parameters.
 */
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.MiniGame;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.StartGame;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Services
{
    public interface ISlot451Service
    {
        Task<Slot451MaasStartGameResponse> StartGameAsync();
        Task<Slot451MaasSpinResponse> SpinAsync(long spinBet, string requestGuid);
        Task<Slot451MaasFreeSpinResponse> FreeSpinAsync(string requestGuid);
        Task<Slot451MaasReSpinResponse> ReSpinAsync(string requestGuid);
        Task<Slot451MiniGameResponse> MiniGameAsync(string requestGuid, string choice);
    }
}
