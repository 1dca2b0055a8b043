/*
 * Sends the machine's three MAAS server calls (start, spin and free spin) through the
 * session-checked request conveyor as JSON posts. Each route's address is built once in the
 * constructor from the current slot id, so the id in effect then is used for the object's whole
 * lifetime. A spin turns its bet into a bet token through the bet service before posting. The
 * start and free spin calls carry no bet.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Maas.Services;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Slot.Slot.Slot408.Api.Dto;
using Newtonsoft.Json;
using Slots.Common.API.Abstract;
using Slots.Common.API.Infra.Communicators;
using Slots.Common.API.RequestConveyor;
using Slots.Common.Network;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.Api
{
    /// <summary>
    /// The machine's server calls (no file names them: written as the MAAS machines' APIs post them, each route under
    /// the slot's id): its start, a spin at a bet (sent as the bet's token) and a free spin.
    /// </summary>
    public class Slot408MaasApi : ApiBaseWithSessionCheck
    {
        private readonly IMaasBetService _betService;
        private readonly ApiCommunication.Network.RpcAddress _startGame;
        private readonly ApiCommunication.Network.RpcAddress _spin;
        private readonly ApiCommunication.Network.RpcAddress _freeSpin;

        public Slot408MaasApi(IRequestConveyorWithSessionCheck requestConveyor, ICurrentSlotIdStorage slotIdStorage, IMaasBetService betService)
            : base(requestConveyor, new EmptyServerCommunicator(ServerType.Slot))
        {
            _betService = betService;
            // For example, with a current slot id of 408 the three routes are "408/startGame",
            // "408/spin" and "408/freeSpin".
            _startGame = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/startGame");
            _spin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/spin");
            _freeSpin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/freeSpin");
        }

        public Task<Slot408MaasStartGameResponse> StartGameAsync()
        {
            // The start's body is an empty object, which Json.NET serializes as "{}".
            return RequestConveyor.MakeRequestAsync<Slot408MaasStartGameResponse>(_startGame, () => new object(), JsonConvert.SerializeObject,
                "application/json");
        }

        public async Task<Slot408MaasSpinResponse> SpinAsync(long bet, string requestGuid)
        {
            // The token is fetched before the request is built, so the body lambda only captures a
            // ready value. If the lookup fails, no spin request is made.
            var betToken = await _betService.GetBetTokenAsync(bet);
            return await RequestConveyor.MakeRequestAsync<Slot408MaasSpinResponse>(_spin,
                () => new DefaultMaasSpinRequest { betToken = betToken, requestGUID = requestGuid }, JsonConvert.SerializeObject, "application/json");
        }

        public Task<Slot408MaasSpinResponse> FreeSpinAsync(string requestGuid)
        {
            // A free spin sends only the request guid, in the base request type, which has no bet
            // token.
            return RequestConveyor.MakeRequestAsync<Slot408MaasSpinResponse>(_freeSpin,
                () => new DefaultMaasSpinRequestBase { requestGUID = requestGuid }, JsonConvert.SerializeObject, "application/json");
        }
    }
}
