/*
 * Sends the machine's four server calls through the session-checking request conveyor. The base is
 * given an empty communicator for the analytic-reporter server type. The start sends an empty
 * object. The spin calls serialize their bodies with Json.NET as application/json.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.StartGame;
using ApiCommunication.Network;
using Newtonsoft.Json;
using Slots.Common.API.Abstract;
using Slots.Common.API.Infra.Communicators;
using Slots.Common.API.RequestConveyor;
using Slots.Common.Network;
using ApiCommunication.API.Infra.Communicators;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Api
{
    /// <summary>
    /// The machine's server calls, each a POST under the current slot id (as the other MAAS machines' APIs).
    /// </summary>
    public class Slot367MaasApi : ApiBaseWithSessionCheck, ISlot367MaasApi
    {
        private readonly RpcAddress _startGame;
        private readonly RpcAddress _spin;
        private readonly RpcAddress _freeSpin;
        private readonly RpcAddress _reSpin;

        public Slot367MaasApi(IRequestConveyorWithSessionCheck requestConveyor, ICurrentSlotIdStorage slotIdStorage)
            : base(requestConveyor, new EmptyServerCommunicator(ServerType.AnalyticReporter))
        {
            // The addresses are built once from the slot id as it stands here, so a later change
            // of CurrentSlotId does not reach them. For example, a slot id "abc" gives
            // "abc/startGame".
            _startGame = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/startGame");
            _spin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/spin");
            _freeSpin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/freeSpin");
            _reSpin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/reSpin");
        }

        public Task<Slot367MaasStartGameResponse> StartGameAsync()
        {
            // The body is a new empty object made by the factory. This overload is given no
            // serializer and no content type.
            return RequestConveyor.MakeRequestAsync<Slot367MaasStartGameResponse>(_startGame, () => new object());
        }

        public Task<Slot367MaasSpinResponse> SpinAsync(string betToken, string requestGuid)
        {
            // Only the paid spin's body carries the bet token along with the request guid.
            return RequestConveyor.MakeRequestAsync<Slot367MaasSpinResponse>(_spin, () => new DefaultMaasSpinRequest
            {
                betToken = betToken,
                requestGUID = requestGuid
            }, JsonConvert.SerializeObject, "application/json");
        }

        public Task<Slot367MaasSpinResponse> FreeSpinAsync(string requestGuid)
        {
            // The free spin and the re-spin send the same guid-only body and differ only in
            // address.
            return RequestConveyor.MakeRequestAsync<Slot367MaasSpinResponse>(_freeSpin, () => new DefaultMaasSpinRequestBase
            {
                requestGUID = requestGuid
            }, JsonConvert.SerializeObject, "application/json");
        }

        public Task<Slot367MaasSpinResponse> ReSpinAsync(string requestGuid)
        {
            return RequestConveyor.MakeRequestAsync<Slot367MaasSpinResponse>(_reSpin, () => new DefaultMaasSpinRequestBase
            {
                requestGUID = requestGuid
            }, JsonConvert.SerializeObject, "application/json");
        }
    }
}
