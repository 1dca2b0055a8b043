using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Api
{
    /// <summary>
    /// The machine's server calls: the start, a spin at a bet's token, a free spin and the wheel's spin.
    /// </summary>
    public interface ISlot369MaasApi
    {
        Task<Slot369MaasStartGameResponse> StartGameAsync();
        Task<Slot369MaasSpinResponse> SpinAsync(string betToken, string requestGuid);
        Task<Slot369MaasSpinResponse> FreeSpinAsync(string requestGuid);
        Task<Slot369MaasSpinResponse> WheelSpinAsync(string requestGuid);
    }
}
