using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.StartGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Services
{
    /// <summary>The machine's routes as its request configuration calls them: the spin takes the bet, the API its token.</summary>
    public interface ISlot367Service
    {
        Task<Slot367MaasStartGameResponse> StartGameAsync();

        Task<Slot367MaasSpinResponse> SpinAsync(long spinBet, string requestGuid);

        Task<Slot367MaasSpinResponse> FreeSpinAsync(string requestGuid);

        Task<Slot367MaasSpinResponse> ReSpinAsync(string requestGuid);
    }
}
