/*
 * Builds the machine's MAAS POST routes for the current slot and sends every call through the
 * session-checked request conveyor, with JSON bodies made by Newtonsoft. The slot id is read once,
 * in the constructor, so each route stays fixed for the life of the instance. Each method hands
 * the conveyor a factory for the body rather than a built object, so the body is created only when
 * the conveyor calls that factory.
 */
using System.Threading.Tasks;
using ApiCommunication.Network;
using Newtonsoft.Json;
using Slots.Common.API.Abstract;
using Slots.Common.API.Infra.Communicators;
using Slots.Common.API.RequestConveyor;
using Slots.Common.Network;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Slot.Slot.Slot369.Api.Dto;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Api
{
    /// <summary>
    /// The machine's routes on the MAAS server, by the current slot's id (the wheel's route name as its request
    /// configuration's: invented).
    /// </summary>
    public class Slot369MaasApi : ApiBaseWithSessionCheck, ISlot369MaasApi
    {
        private readonly RpcAddress _startGame;
        private readonly RpcAddress _spin;
        private readonly RpcAddress _freeSpin;
        private readonly RpcAddress _wheelSpin;

        public Slot369MaasApi(IRequestConveyorWithSessionCheck requestConveyor, ICurrentSlotIdStorage slotIdStorage)
            : base(requestConveyor, new EmptyServerCommunicator(ServerType.Maas))
        {
            // The id is put in front of the route name, so a slot id of 369 gives the path
            // "369/startGame"; the other routes follow the same pattern.
            _startGame = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/startGame");
            _spin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/spin");
            _freeSpin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/freeSpin");
            _wheelSpin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/wheelSpin");
        }

        /// <summary>
        /// The start request has no fields, so the body factory's new object() is serialized as
        /// "{}".
        /// </summary>
        public Task<Slot369MaasStartGameResponse> StartGameAsync() =>
            RequestConveyor.MakeRequestAsync<Slot369MaasStartGameResponse>(_startGame, () => new object(), JsonConvert.SerializeObject, "application/json");

        /// <summary>
        /// Only the paid spin sends a bet token along with the request GUID.
        /// </summary>
        public Task<Slot369MaasSpinResponse> SpinAsync(string betToken, string requestGuid) =>
            RequestConveyor.MakeRequestAsync<Slot369MaasSpinResponse>(_spin,
                () => new DefaultMaasSpinRequest { betToken = betToken, requestGUID = requestGuid }, JsonConvert.SerializeObject, "application/json");

        /// <summary>
        /// Free spins and wheel spins send the base request type, which carries only the request
        /// GUID.
        /// </summary>
        public Task<Slot369MaasSpinResponse> FreeSpinAsync(string requestGuid) =>
            RequestConveyor.MakeRequestAsync<Slot369MaasSpinResponse>(_freeSpin,
                () => new DefaultMaasSpinRequestBase { requestGUID = requestGuid }, JsonConvert.SerializeObject, "application/json");

        public Task<Slot369MaasSpinResponse> WheelSpinAsync(string requestGuid) =>
            RequestConveyor.MakeRequestAsync<Slot369MaasSpinResponse>(_wheelSpin,
                () => new DefaultMaasSpinRequestBase { requestGUID = requestGuid }, JsonConvert.SerializeObject, "application/json");
    }
}
