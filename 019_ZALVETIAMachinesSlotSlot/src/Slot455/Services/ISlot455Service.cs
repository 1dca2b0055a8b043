/*
 * Declares the asynchronous Slot455 game calls: starting a game, a spin that takes a bet amount
 * and a request GUID, and free spins and respins that take only a request GUID.
 */
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.StartGame;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Services
{
    public interface ISlot455Service
    {
        Task<Slot455MaasStartGameResponse> StartGameAsync();

        Task<Slot455MaasSpinResponse> SpinAsync(long spinBet, string requestGuid);

        Task<Slot455MaasFreeSpinResponse> FreeSpinAsync(string requestGuid);

        Task<Slot455MaasReSpinResponse> ReSpinAsync(string requestGuid);
    }
}
