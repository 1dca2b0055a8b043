/*
 * Declares the machine's four asynchronous server calls. Only the spin takes a bet token, and
 * every call except the start takes a request guid.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.StartGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto
{
    /// <summary>
    /// The machine's server calls: start game, spin, free spin and re-spin.
    /// </summary>
    public interface ISlot409MaasApi
    {
        Task<Slot409MaasStartGameResponse> StartGameAsync();

        /// <summary>
        /// The bet token is passed as a string.
        /// </summary>
        Task<Slot409MaasSpinResponse> SpinAsync(string betToken, string requestGuid);

        Task<Slot409MaasFreeSpinResponse> FreeSpinAsync(string requestGuid);

        Task<Slot409MaasReSpinResponse> ReSpinAsync(string requestGuid);
    }
}
