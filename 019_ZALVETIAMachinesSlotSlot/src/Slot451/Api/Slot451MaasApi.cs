/*
 * HTTP client for this slot's five server calls: start game, spin, free spin, respin and mini
 * game. The constructor builds one POST address per call from the current slot id, so the id is
 * read only at construction and an existing instance keeps its addresses. Each method hands the
 * address, a body factory, a serializer and a content type to the request conveyor and returns its
 * task typed to the matching response DTO. SpinAsync also reads the fast-spin flag from shared
 * storage on every call to choose between two request bodies.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ApiCommunication.Network;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.MiniGame;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Request;
using Newtonsoft.Json;
using Slots.Common.API.Abstract;
using Slots.Common.API.Infra.Communicators;
using Slots.Common.API.RequestConveyor;
using Slots.Common.Network;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api
{
    public class Slot451MaasApi : ApiBaseWithSessionCheck, ISlot451MaasApi
    {
        /// <summary>
        /// Fixed at construction as slot id plus call name; for a slot id of 7 this is
        /// "7/startGame".
        /// </summary>
        private readonly RpcAddress _startGame;
        private readonly RpcAddress _spin;
        private readonly RpcAddress _freeSpin;
        private readonly RpcAddress _reSpin;
        private readonly RpcAddress _miniGame;
        /// <summary>
        /// Read only by SpinAsync, for the fast-spin flag.
        /// </summary>
        private readonly ISlotSharedDataStorage _sharedDataStorage;

        /// <summary>
        /// The base receives an EmptyServerCommunicator for the Wms server type, while every call
        /// here goes through RequestConveyor.
        /// </summary>
        public Slot451MaasApi(IRequestConveyorWithSessionCheck requestConveyor,
            ICurrentSlotIdStorage slotIdStorage,
            ISlotSharedDataStorage sharedDataStorage) : base(requestConveyor, new EmptyServerCommunicator(ServerType.Wms))
        {
            _sharedDataStorage = sharedDataStorage;
            _startGame = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/startGame");
            _spin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/spin");
            _freeSpin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/freeSpin");
            _reSpin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/reSpin");
            _miniGame = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/miniGame");
        }

        public async Task<Slot451MaasStartGameResponse> StartGameAsync()
        {
            // Start game alone uses form-urlencoded content with a null serializer and an empty
            // object as the body; it is also the only method that awaits, the others return the
            // conveyor's task directly.
            return await RequestConveyor.MakeRequestAsync<Slot451MaasStartGameResponse>(_startGame,
                () => new object(), null, "application/x-www-form-urlencoded");
        }

        public Task<Slot451MaasSpinResponse> SpinAsync(string betToken, string requestGuid)
        {
            // ContainsTag is checked first so Get<bool> runs only when the tag exists; a missing
            // tag means a plain spin.
            var isFastSpinsActive = _sharedDataStorage.ContainsTag("IsFastSpinFeatureEnabled") && _sharedDataStorage.Get<bool>("IsFastSpinFeatureEnabled");
            // With fast spin on, a TrackableMaasSpinRequest is sent with isFastButtonOn set to
            // true in its tracking data; otherwise a DefaultMaasSpinRequest with the same bet
            // token and GUID. Both go out as JSON.
            return isFastSpinsActive
                ? RequestConveyor.MakeRequestAsync<Slot451MaasSpinResponse>(_spin,
                    () => new TrackableMaasSpinRequest
                {
                    betToken = betToken,
                    requestGUID = requestGuid,
                    trackingData = new Dictionary<TrackingDataType, object> { { TrackingDataType.isFastButtonOn, true } }
                }, JsonConvert.SerializeObject, "application/json")
                : RequestConveyor.MakeRequestAsync<Slot451MaasSpinResponse>(_spin,
                    () => new DefaultMaasSpinRequest
                    {
                        betToken = betToken,
                        requestGUID = requestGuid
                    }, JsonConvert.SerializeObject, "application/json");
        }

        public Task<Slot451MaasFreeSpinResponse> FreeSpinAsync(string requestGuid)
        {
            // Free spin sends only the base request type holding the GUID.
            return RequestConveyor.MakeRequestAsync<Slot451MaasFreeSpinResponse>(_freeSpin,
                () => new DefaultMaasSpinRequestBase
                {
                    requestGUID = requestGuid
                }, JsonConvert.SerializeObject, "application/json");
        }
        
        public Task<Slot451MaasReSpinResponse> ReSpinAsync(string requestGuid)
        {
            // Respin uses DefaultMaasSpinRequest but sets only the GUID, so no bet token is
            // assigned.
            return RequestConveyor.MakeRequestAsync<Slot451MaasReSpinResponse>(_reSpin,
                () => new DefaultMaasSpinRequest
                {
                    requestGUID = requestGuid
                }, JsonConvert.SerializeObject, "application/json");
        }

        public Task<Slot451MiniGameResponse> MiniGameAsync(string requestGuid, string choice)
        {
            // The choice is sent alongside the GUID in Slot451MiniGameRequest.
            return RequestConveyor.MakeRequestAsync<Slot451MiniGameResponse>(_miniGame,
                () => new Slot451MiniGameRequest
                {
                    choice = choice,
                    requestGUID = requestGuid
                }, JsonConvert.SerializeObject, "application/json");
        }
    }
}
