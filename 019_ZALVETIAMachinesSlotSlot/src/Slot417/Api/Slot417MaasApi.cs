/*
 * Client for this slot's four server calls. The constructor builds one POST address per call from
 * the current slot id. Each method hands its address, a body factory, a serializer and a content
 * type to the session-checking request conveyor, and returns the typed reply. Start game sends an
 * empty object as form data with no serializer, while spin, free spin and re-spin send JSON; spin
 * switches to a trackable body that marks the request as a fast spin when the shared
 * IsFastSpinFeatureEnabled flag is set.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ApiCommunication.API.Infra.Communicators;
using ApiCommunication.Network;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.StartGame;
using Newtonsoft.Json;
using Slots.Common.API.Abstract;
using Slots.Common.API.Infra.Communicators;
using Slots.Common.API.RequestConveyor;
using Slots.Common.Network;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Api
{
    public class Slot417MaasApi : ApiBaseWithSessionCheck, ISlot417MaasApi
    {
        private readonly RpcAddress _startGame;
        private readonly RpcAddress _spin;
        private readonly RpcAddress _freeSpin;
        private readonly RpcAddress _reSpin;
        private readonly ISlotSharedDataStorage _sharedDataStorage;

        /// <summary>
        /// Besides the conveyor, the base receives an EmptyServerCommunicator for SpinAndWin.
        /// </summary>
        public Slot417MaasApi(
            IRequestConveyorWithSessionCheck requestConveyor,
            ICurrentSlotIdStorage slotIdStorage,
            ISlotSharedDataStorage sharedDataStorage) : base(requestConveyor, new EmptyServerCommunicator(ServerType.SpinAndWin))
        {
            _sharedDataStorage = sharedDataStorage;
            // The slot id is read once here, so these addresses keep the id from construction time
            // even if the storage changes later.
            _startGame = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/startGame");
            _spin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/spin");
            _freeSpin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/freeSpin");
            _reSpin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/reSpin");
        }

        public async Task<Slot417MaasStartGameResponse> StartGameAsync()
        {
            // This call is awaited, unlike the other methods, which return the conveyor's task
            // directly.
            return await RequestConveyor.MakeRequestAsync<Slot417MaasStartGameResponse>(_startGame,
                () => new object(), null, "application/x-www-form-urlencoded");
        }

        public Task<Slot417MaasSpinResponse> SpinAsync(string  betToken, string requestGuid)
        {
            // Get runs only after ContainsTag finds the tag, and a missing or false flag falls
            // through to the plain request below.
            if (_sharedDataStorage.ContainsTag("IsFastSpinFeatureEnabled") && 
                _sharedDataStorage.Get<bool>("IsFastSpinFeatureEnabled"))
                return RequestConveyor.MakeRequestAsync<Slot417MaasSpinResponse>(_spin,
                    () => new TrackableMaasSpinRequest
                    {
                        betToken = betToken,
                        requestGUID = requestGuid,
                        trackingData = new Dictionary<TrackingDataType, object>
                        {
                            { TrackingDataType.IsFastSpin, true }
                        }
                    },
                    JsonConvert.SerializeObject,
                    "application/json");
            return RequestConveyor.MakeRequestAsync<Slot417MaasSpinResponse>(_spin,
               () => new DefaultMaasSpinRequest
               {
                   betToken = betToken,
                   requestGUID = requestGuid
               },
               JsonConvert.SerializeObject,
               "application/json");
        }

        public Task<Slot417MaasFreeSpinResponse> FreeSpinAsync(string requestGuid)
        {
            return RequestConveyor.MakeRequestAsync<Slot417MaasFreeSpinResponse>(_freeSpin,
                () => new DefaultMaasSpinRequestBase
                {
                    requestGUID = requestGuid
                }, JsonConvert.SerializeObject, "application/json");
        }

        public Task<Slot417MaasReSpinResponse> ReSpinAsync(string requestGuid)
        {
            // Uses the full spin request type but sets only requestGUID, so betToken keeps its
            // default; free spin uses the base request type instead.
            return RequestConveyor.MakeRequestAsync<Slot417MaasReSpinResponse>(_reSpin,
                () => new DefaultMaasSpinRequest
                {
                    requestGUID = requestGuid
                }, JsonConvert.SerializeObject, "application/json");
        }
    }
}
