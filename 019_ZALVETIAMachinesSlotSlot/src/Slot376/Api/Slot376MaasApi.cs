/*
 * Serves Slot376's server calls by wrapping a Slot424MaasApi. The start and the spin are sent here
 * and read into Slot376's own answer types, and each spin adds the chosen bar length from the
 * shared data. Free spins and re-spins go unchanged to the wrapped 424 API.
 */
using System.Threading.Tasks;
using ApiCommunication.Network;
using Newtonsoft.Json;
using Slots.Common.API.Abstract;
using Slots.Common.API.Infra.Communicators;
using Slots.Common.API.RequestConveyor;
using Slots.Common.Network;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Api
{
    /// <summary>
    /// Slot376's server calls: 424's, but the start and a spin read 376's answers, and a spin asks with the progress bar's
    /// length the player chose (the shared data's "ActiveProgression", as its progress sets it; the field's name invented).
    /// </summary>
    public class Slot376MaasApi : ApiBaseWithSessionCheck, ISlot424MaasApi
    {
        private readonly Slot424MaasApi _api;
        private readonly ISlotSharedDataStorage _sharedDataStorage;
        private readonly RpcAddress _startGame;
        private readonly RpcAddress _spin;

        public Slot376MaasApi(IRequestConveyorWithSessionCheck requestConveyor, ICurrentSlotIdStorage slotIdStorage, ISlotSharedDataStorage sharedDataStorage)
            : base(requestConveyor, new EmptyServerCommunicator(ServerType.Maas))
        {
            // The wrapped 424 API gets the same conveyor, slot id storage and shared data, and
            // serves only the calls that are passed on to it.
            _api = new Slot424MaasApi(requestConveyor, slotIdStorage, sharedDataStorage);
            _sharedDataStorage = sharedDataStorage;
            // Both addresses are built once, here, from the slot id current at construction.
            _startGame = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/startGame");
            _spin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/spin");
        }

        public async Task<Slot424MaasStartGameResponse> StartGameAsync()
        {
            // Posts an empty object and reads the answer as Slot376MaasStartGameResponse. It is
            // returned as its 424 base type, so a caller that wants Progressions must cast it.
            return await RequestConveyor.MakeRequestAsync<Slot376MaasStartGameResponse>(_startGame, () => new object(),
                null, "application/x-www-form-urlencoded");
        }

        public async Task<Slot424MaasSpinResponse> SpinAsync(string betToken, string requestGuid)
        {
            // The body is built inside the lambda, so activeProgression is whatever the shared
            // data holds when the conveyor calls it. 0 is the fallback passed to Get. The key must
            // match the one the progress component writes.
            return await RequestConveyor.MakeRequestAsync<Slot376MaasSpinResponse>(_spin,
                () => new { betToken, requestGUID = requestGuid, activeProgression = _sharedDataStorage.Get("ActiveProgression", 0) },
                JsonConvert.SerializeObject, "application/json");
        }

        /// <summary>
        /// Free spins and re-spins read plain 424 answers, with no progression sent.
        /// </summary>
        public Task<Slot424MaasFreeSpinResponse> FreeSpinAsync(string requestGuid) => _api.FreeSpinAsync(requestGuid);

        public Task<Slot424MaasReSpinResponse> ReSpinAsync(string requestGuid) => _api.ReSpinAsync(requestGuid);
    }
}
