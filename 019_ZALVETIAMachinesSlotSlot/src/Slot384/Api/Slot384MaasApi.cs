/*
 * Posts Slot384's four calls through the session-checking request conveyor, each to an address
 * built from the current slot id and the route's name, and returns the conveyor's typed task. The
 * start sends an empty object with no serializer and the form content type; the other three
 * serialize their body with Newtonsoft's JSON as application/json.
 */
using System.Threading.Tasks;
using ApiCommunication.Network;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Slot.Slot.Slot384.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot384.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame;
using Newtonsoft.Json;
using Slots.Common.API.Abstract;
using Slots.Common.API.Infra.Communicators;
using Slots.Common.API.RequestConveyor;
using Slots.Common.Network;

namespace ZALVETIA.Machines.Slot.Slot.Slot384.Api
{
    /// <summary>
    /// Slot384's server calls, each posted to the slot's id and its route (424's form); the mode's choice posts
    /// the mode's id with the request's guid (its route's and fields' names invented: no file gives them).
    /// </summary>
    public class Slot384MaasApi : ApiBaseWithSessionCheck, ISlot384MaasApi
    {
        /// <summary>
        /// The addresses are fixed in the constructor, so a slot id that changes in the storage
        /// later does not reach them.
        /// </summary>
        private readonly RpcAddress _startGame;
        private readonly RpcAddress _spin;
        private readonly RpcAddress _freeSpin;
        private readonly RpcAddress _selectFreeSpinMode;

        /// <summary>
        /// The base gets an empty communicator for the MAAS server type; every call below goes
        /// through the request conveyor instead.
        /// </summary>
        public Slot384MaasApi(IRequestConveyorWithSessionCheck requestConveyor, ICurrentSlotIdStorage slotIdStorage)
            : base(requestConveyor, new EmptyServerCommunicator(ServerType.Maas))
        {
            // If the current slot id is "384", the start's address is "384/startGame".
            _startGame = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/startGame");
            _spin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/spin");
            _freeSpin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/freeSpin");
            _selectFreeSpinMode = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/selectFreeSpinMode");
        }

        public Task<Slot424MaasStartGameResponse> StartGameAsync()
        {
            // Passes no serializer and the form content type, unlike the three JSON calls below.
            return RequestConveyor.MakeRequestAsync<Slot424MaasStartGameResponse>(_startGame, () => new object(),
                null, "application/x-www-form-urlencoded");
        }

        public Task<Slot384MaasSpinResponse> SpinAsync(string betToken, string requestGuid)
        {
            // The bet token and the guid go into the shared default spin request, the guid under
            // requestGUID.
            return RequestConveyor.MakeRequestAsync<Slot384MaasSpinResponse>(_spin,
                () => new DefaultMaasSpinRequest { betToken = betToken, requestGUID = requestGuid },
                JsonConvert.SerializeObject, "application/json");
        }

        public Task<Slot384MaasFreeSpinResponse> FreeSpinAsync(string requestGuid)
        {
            // Only the guid goes out, in the base spin request.
            return RequestConveyor.MakeRequestAsync<Slot384MaasFreeSpinResponse>(_freeSpin,
                () => new DefaultMaasSpinRequestBase { requestGUID = requestGuid },
                JsonConvert.SerializeObject, "application/json");
        }

        public Task<Slot384MaasSelectFreeSpinModeResponse> SelectFreeSpinModeAsync(int freeSpinsModeId, string requestGuid)
        {
            // An anonymous object serializes under its member names as written, here
            // freeSpinsModeId and requestGUID.
            return RequestConveyor.MakeRequestAsync<Slot384MaasSelectFreeSpinModeResponse>(_selectFreeSpinMode,
                () => new { freeSpinsModeId, requestGUID = requestGuid },
                JsonConvert.SerializeObject, "application/json");
        }
    }
}
