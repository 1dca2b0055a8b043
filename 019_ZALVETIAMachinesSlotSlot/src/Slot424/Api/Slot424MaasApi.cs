/*
 * Client for the Slot424 server endpoints: start game, spin, free spin and respin. The constructor
 * builds one POST address per endpoint from the current slot id, so the slot id is read once and
 * fixed for the instance's lifetime. Each method hands its address, a request-body factory, a
 * serializer and a content type to the shared request conveyor and returns its task. SpinAsync
 * reads a shared-data flag to decide whether to attach fast-spin tracking data.
 */
using System.Threading.Tasks;
using ApiCommunication.Network;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.StartGame;
using Newtonsoft.Json;
using Slots.Common.API.Abstract;
using Slots.Common.API.Infra.Communicators;
using Slots.Common.API.RequestConveyor;
using Slots.Common.Network;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api
{
    public class Slot424MaasApi : ApiBaseWithSessionCheck, ISlot424MaasApi
    {
        private readonly RpcAddress _startGame;
        private readonly RpcAddress _spin;
        private readonly RpcAddress _freeSpin;
        private readonly RpcAddress _reSpin;
        private readonly RpcAddress _playBonus;
        private readonly ISlotSharedDataStorage _sharedDataStorage;

        /// <summary>
        /// Passes an EmptyServerCommunicator for the Maas server type to the base class; every
        /// request method here goes through RequestConveyor instead.
        /// </summary>
        public Slot424MaasApi(
            IRequestConveyorWithSessionCheck requestConveyor,
            ICurrentSlotIdStorage slotIdStorage,
            ISlotSharedDataStorage sharedDataStorage) : base(requestConveyor, new EmptyServerCommunicator(ServerType.Maas))
        {
            _sharedDataStorage = sharedDataStorage;
            // Each path is the slot id followed by the endpoint name, so a slot id of 424 would
            // give 424/spin.
            _startGame = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/startGame");
            _spin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/spin");
            _freeSpin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/freeSpin");
            _reSpin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/reSpin");
            _playBonus = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/playBonusGame");
        }

        /// <summary>
        /// Sends an empty object as the body with null as the serializer and a form-urlencoded
        /// content type, unlike the other calls, which serialize JSON with JsonConvert.
        /// </summary>
        public async Task<Slot424MaasStartGameResponse> StartGameAsync()
        {
            return await RequestConveyor.MakeRequestAsync<Slot424MaasStartGameResponse>(_startGame, () => new object(),
                null, "application/x-www-form-urlencoded");
        }

        public Task<Slot424MaasSpinResponse> SpinAsync(string betToken, string requestGuid)
        {
            // Fast-spin tracking is sent only when the IsFastSpinFeatureEnabled tag exists and
            // holds true; checking ContainsTag first keeps Get from reading a missing tag.
            if (!_sharedDataStorage.ContainsTag("IsFastSpinFeatureEnabled") ||
                !_sharedDataStorage.Get<bool>("IsFastSpinFeatureEnabled"))
            {
                // Plain request: bet token and request GUID only.
                return RequestConveyor.MakeRequestAsync<Slot424MaasSpinResponse>(_spin,
                    () => new DefaultMaasSpinRequest
                    {
                        betToken = betToken,
                        requestGUID = requestGuid
                    },
                    JsonConvert.SerializeObject, "application/json");
            }

            // Same fields plus tracking data flagging fast spin as enabled; the value is always
            // true because this branch runs only when the flag is set.
            return RequestConveyor.MakeRequestAsync<Slot424MaasSpinResponse>(_spin, () => new TrackableMaasSpinRequest
            {
                betToken = betToken,
                requestGUID = requestGuid,
                trackingData = new System.Collections.Generic.Dictionary<TrackingDataType, object>
                {
                    {TrackingDataType.FastSpinEnabledState, true},
                },
            },
                JsonConvert.SerializeObject, "application/json");
        }

        /// <summary>
        /// Free spins send only the request GUID, using the base request type with no bet token.
        /// </summary>
        public Task<Slot424MaasFreeSpinResponse> FreeSpinAsync(string requestGuid)
        {
            return RequestConveyor.MakeRequestAsync<Slot424MaasFreeSpinResponse>(_freeSpin,
                () => new DefaultMaasSpinRequestBase
                {
                    requestGUID = requestGuid
                },
                JsonConvert.SerializeObject, "application/json");
        }

        /// <summary>
        /// Respins use the full DefaultMaasSpinRequest type but set only the GUID, leaving betToken
        /// unset.
        /// </summary>
        public Task<Slot424MaasReSpinResponse> ReSpinAsync(string requestGuid)
        {
            return RequestConveyor.MakeRequestAsync<Slot424MaasReSpinResponse>(_reSpin, () => new DefaultMaasSpinRequest
                {
                    requestGUID = requestGuid
                },
                JsonConvert.SerializeObject, "application/json");
        }
    }
}
