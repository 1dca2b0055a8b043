/*
 * Sends this slot's four server calls (start game, spin, free spin and wheel) through the
 * session-checked request conveyor and returns their typed responses. The constructor builds one
 * POST address per call from the current slot id. Each method hands the conveyor its address and a
 * factory for the body, and every call except start game also passes JSON serialization. Only spin
 * reads shared data storage, to decide whether to mark the request as a fast spin.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Wheel;
using ApiCommunication.Network;
using Newtonsoft.Json;
using Slots.Common.API.Abstract;
using Slots.Common.API.Infra.Communicators;
using Slots.Common.API.RequestConveyor;
using Slots.Common.Network;
using ApiCommunication.API.Infra.Communicators;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api
{
    public class Slot450MaasApi : ApiBaseWithSessionCheck, ISlot450MaasApi
    {
        private readonly RpcAddress _startGame;
        private readonly RpcAddress _spin;
        private readonly RpcAddress _freeSpin;
        private readonly RpcAddress _wheel;
        
        /// <summary>
        /// Read on every spin to check the fast spin flag.
        /// </summary>
        private readonly ISlotSharedDataStorage _sharedDataStorage;

        /// <summary>
        /// Addresses are built once here from CurrentSlotId; for a slot id of 450 the spin address
        /// is "450/spin". A later change of the stored slot id does not reach this instance, since
        /// the fields are readonly.
        /// </summary>
        public Slot450MaasApi(IRequestConveyorWithSessionCheck requestConveyor, ICurrentSlotIdStorage slotIdStorage, ISlotSharedDataStorage sharedDataStorage)
            : base(requestConveyor, new EmptyServerCommunicator(ServerType.AnalyticReporter))
        {
            _sharedDataStorage = sharedDataStorage;
            _startGame = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/startGame");
            _spin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/spin");
            _freeSpin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/freeSpin");
            _wheel = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/wheel");
        }

        public async Task<Slot450MaasStartGameResponse> StartGameAsync()
        {
            // The body factory yields an empty object, and unlike the other calls no serializer or
            // content type is passed here.
            return await RequestConveyor.MakeRequestAsync<Slot450MaasStartGameResponse>(_startGame, () => new object());
        }

        public Task<Slot450MaasSpinResponse> SpinAsync(string betToken, string requestGuid)
        {
            // ContainsTag is checked first so Get is only asked for the flag once it exists; a
            // missing tag and a false value both fall through to the plain request.
            if (_sharedDataStorage.ContainsTag("IsFastSpinFeatureEnabled") &&
                _sharedDataStorage.Get<bool>("IsFastSpinFeatureEnabled"))
            {
                return RequestConveyor.MakeRequestAsync<Slot450MaasSpinResponse>(_spin, () => new TrackableMaasSpinRequest
                {
                    betToken = betToken,
                    requestGUID = requestGuid,
                    trackingData = new Dictionary<TrackingDataType, object>
                    {
                        {TrackingDataType.IsFastSpin, true}
                    }
                }, JsonConvert.SerializeObject, "application/json");
            }
            return RequestConveyor.MakeRequestAsync<Slot450MaasSpinResponse>(_spin, () => new DefaultMaasSpinRequest
            {
                betToken = betToken,
                requestGUID = requestGuid
            }, JsonConvert.SerializeObject, "application/json");
        }

        public Task<Slot450MaasFreeSpinResponse> FreeSpinAsync(string requestGuid)
        {
            // Free spins and wheel spins send only the request guid, with no bet token.
            return RequestConveyor.MakeRequestAsync<Slot450MaasFreeSpinResponse>(_freeSpin, () => new DefaultMaasSpinRequestBase
            {
                requestGUID = requestGuid,
            }, JsonConvert.SerializeObject, "application/json");
        }

        public Task<Slot450WheelResponse> WheelSpinAsync(string requestGuid)
        {
            return RequestConveyor.MakeRequestAsync<Slot450WheelResponse>(_wheel, () => new DefaultMaasSpinRequestBase
            {
                requestGUID = requestGuid,
            }, JsonConvert.SerializeObject, "application/json");
        }
    }
}
