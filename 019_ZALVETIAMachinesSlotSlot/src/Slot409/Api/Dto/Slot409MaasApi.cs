/*
 * Client for the slot's four server calls: start game, spin, free spin and re-spin. The
 * constructor builds one POST address per call from the current slot id. Each method hands the
 * request conveyor its address, a factory for the body, a serializer and a content type, and
 * returns the conveyor's task typed to the matching response DTO. Spin alone reads shared data,
 * picking a plain or a tracked body from a stored flag.
 */
using ApiCommunication.Network;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.StartGame;
using Newtonsoft.Json;
using Slots.Common.API.Abstract;
using Slots.Common.API.Infra.Communicators;
using Slots.Common.API.RequestConveyor;
using Slots.Common.Network;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto
{
    public class Slot409MaasApi : ApiBaseWithSessionCheck, ISlot409MaasApi
    {
        private readonly RpcAddress _startGame;
        private readonly RpcAddress _spin;
        private readonly RpcAddress _freeSpin;
        private readonly RpcAddress _reSpin;
        private readonly ISlotSharedDataStorage _sharedDataStorage;

        public Slot409MaasApi(IRequestConveyorWithSessionCheck requestConveyor,
            ICurrentSlotIdStorage slotIdStorage,
            ISlotSharedDataStorage sharedDataStorage) : base(requestConveyor, new EmptyServerCommunicator(ServerType.Maas))
        {
            _sharedDataStorage = sharedDataStorage;
            // The slot id is read once, here, so all four addresses keep the id that was current
            // at construction; for id 409 the spin path is 409/spin.
            _startGame = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/startGame");
            _spin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/spin");
            _freeSpin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/freeSpin");
            _reSpin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/reSpin");
        }

        public Task<Slot409MaasStartGameResponse> StartGameAsync()
        {
            // Start game sends an empty object with a null serializer and a form-encoded content
            // type, while every other call sends JSON.
            return (RequestConveyor).MakeRequestAsync<Slot409MaasStartGameResponse>(
                _startGame, () => new object(), null, "application/x-www-form-urlencoded");
        }

        public Task<Slot409MaasSpinResponse> SpinAsync(string betToken, string requestGuid)
        {
            // ContainsTag is checked first so Get is never asked for a missing tag, and with no
            // tag the flag counts as false. The flag is read on each call, so a change applies
            // from the next spin.
            var isFastSpinFeatureEnabled = _sharedDataStorage.ContainsTag("IsFastSpinFeatureEnabled")
                                           && _sharedDataStorage.Get<bool>("IsFastSpinFeatureEnabled");
            if (!isFastSpinFeatureEnabled)
            {
                return RequestConveyor.MakeRequestAsync<Slot409MaasSpinResponse>(
                    _spin, () => new DefaultMaasSpinRequest
                    {
                        betToken = betToken,
                        requestGUID = requestGuid
                    }, JsonConvert.SerializeObject, "application/json");
            }

            // With the flag on, the body adds tracking data marking AutospinOn as true alongside
            // the bet token and request GUID.
            return RequestConveyor.MakeRequestAsync<Slot409MaasSpinResponse>(
                _spin, () => new TrackableMaasSpinRequest
                {
                    betToken = betToken,
                    requestGUID = requestGuid,
                    trackingData = new Dictionary<TrackingDataType, object>
                    {
                        {TrackingDataType.AutospinOn, true}
                    }
                }, JsonConvert.SerializeObject, "application/json");
        }

        public Task<Slot409MaasFreeSpinResponse> FreeSpinAsync(string requestGuid)
        {
            // Free spin uses the base request type and sets only the request GUID.
            return (RequestConveyor).MakeRequestAsync<Slot409MaasFreeSpinResponse>(
                _freeSpin, () => new DefaultMaasSpinRequestBase
                {
                    requestGUID = requestGuid
                }, JsonConvert.SerializeObject, "application/json");
        }

        public Task<Slot409MaasReSpinResponse> ReSpinAsync(string requestGuid)
        {
            // Re-spin uses the full spin request type but sets only the GUID, so betToken keeps
            // its default.
            return (RequestConveyor).MakeRequestAsync<Slot409MaasReSpinResponse>(
                _reSpin, () => new DefaultMaasSpinRequest
                {
                    requestGUID = requestGuid
                }, JsonConvert.SerializeObject, "application/json");
        }
    }
}
