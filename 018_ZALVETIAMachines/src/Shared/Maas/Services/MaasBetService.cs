using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Slots.Common.API.Abstract;
using Slots.Common.API.Infra.Communicators;
using Slots.Common.API.RequestConveyor;
using Slots.Common.Network;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Slot;

namespace ZALVETIA.Machines.Shared.Maas.Services
{
    /// <summary>
    /// The machine's bets from its MAAS server (route SLOTID/bets), kept once fetched: each bet under
    /// the token the server gave it, which a spin sends in place of the bet's value.
    /// </summary>
    public class MaasBetService : ApiBaseWithSessionCheck, IMaasBetService
    {
        private readonly ApiCommunication.Network.RpcAddress _bets;
        private MaasBetDto _cached;

        public MaasBetService(IRequestConveyorWithSessionCheck requestConveyor, ICurrentSlotIdStorage slotIdStorage)
            : base(requestConveyor, new EmptyServerCommunicator(ServerType.Maas))
        {
            _bets = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/bets");
        }

        public async Task<MaasBetDto> GetBetsWithCacheAsync(bool useCache)
        {
            if (!useCache || _cached == null)
            {
                _cached = await RequestConveyor.MakeRequestAsync<MaasBetDto>(_bets, () => new object(), JsonConvert.SerializeObject, "application/json");
            }

            return _cached;
        }

        public async Task<string> GetBetTokenAsync(long bet)
        {
            var bets = await GetBetsWithCacheAsync(true);
            return bets.Bets.FirstOrDefault(b => b.Value.Value == bet).Key;
        }
    }
}
