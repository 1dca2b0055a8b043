using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Services
{
    /// <summary>The machine's server calls as its routes make them: a spin takes the bet's amount, the API its token.</summary>
    public interface ISlot369Service
    {
        Task<Slot369MaasStartGameResponse> StartGameAsync();
        Task<Slot369MaasSpinResponse> SpinAsync(long spinBet, string requestGuid);
        Task<Slot369MaasSpinResponse> FreeSpinAsync(string requestGuid);
        Task<Slot369MaasSpinResponse> WheelSpinAsync(string requestGuid);
    }
}
