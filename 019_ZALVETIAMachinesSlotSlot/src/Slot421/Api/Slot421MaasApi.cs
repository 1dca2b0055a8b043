/*
 * Client for the four Slot421 server calls. The constructor builds one POST address per call by
 * prefixing the current slot id to startGame, spin, freeSpin and wheel. The slot id is therefore
 * read only once, at construction. Each method hands the request conveyor its address, a body
 * factory, a serializer and a content type, and returns the typed response.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Slot.Slot.PierreMaas.Api.Dto;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Wheel;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.StartGame;
using Newtonsoft.Json;
using Slots.Common.API.Abstract;
using Slots.Common.API.Infra.Communicators;
using Slots.Common.API.RequestConveyor;
using Slots.Common.Network;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api
{
    public class Slot421MaasApi: ApiBaseWithSessionCheck, ISlot421MaasApi
    {
        private readonly ApiCommunication.Network.RpcAddress _startGame;
        private readonly ApiCommunication.Network.RpcAddress _spin;
        private readonly ApiCommunication.Network.RpcAddress _freeSpin;
        private readonly ApiCommunication.Network.RpcAddress _wheel;
        
        public Slot421MaasApi(IRequestConveyorWithSessionCheck requestConveyor, 
            ICurrentSlotIdStorage slotIdStorage) :
            base(requestConveyor, new EmptyServerCommunicator(ServerType.Slot))
        {
            // If CurrentSlotId were 5, this path would be "5/startGame"; the server path is
            // startGame, while the route in the request configuration is named start.
            _startGame= CreateAddressPost($"{slotIdStorage.CurrentSlotId}/startGame");
            _spin= CreateAddressPost($"{slotIdStorage.CurrentSlotId}/spin");
            _freeSpin= CreateAddressPost($"{slotIdStorage.CurrentSlotId}/freeSpin");
            _wheel = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/wheel");
        }

        /// <summary>
        /// Awaits the conveyor and returns its result, while the other three methods return the
        /// conveyor's task directly.
        /// </summary>
        public async Task<Slot421MaasStartGameResponse> StartGameAsync()
        {
            // Sends an empty object body with a null serializer and form-urlencoded content, while
            // the other three calls send JSON.
            var response =
                await RequestConveyor.MakeRequestAsync<Slot421MaasStartGameResponse>(_startGame  ,
                    () => new object(),
                    null,
                    "application/x-www-form-urlencoded");
            return response;
        }

        /// <summary>
        /// The betToken string goes into DefaultMaasSpinRequest next to requestGUID; the lambda
        /// builds the body and JsonConvert serializes it.
        /// </summary>
        public Task<Slot421MaasSpinResponse> SpinAsync(string betToken, string requestGuid)
        {
            return RequestConveyor.MakeRequestAsync<Slot421MaasSpinResponse>(_spin,
                () => new DefaultMaasSpinRequest {betToken = betToken, requestGUID = requestGuid},
                JsonConvert.SerializeObject, "application/json");
        }

        public Task<Slot421MaasFreeSpinResponse> FreeSpinAsync(string requestGuid)
        {
            return RequestConveyor.MakeRequestAsync<Slot421MaasFreeSpinResponse>(_freeSpin,
                () => new DefaultMaasSpinRequestBase {requestGUID = requestGuid},
                JsonConvert.SerializeObject, "application/json");
        }
        
        /// <summary>
        /// Free spin and wheel send the same body type holding only requestGUID, and differ only in
        /// address and response type.
        /// </summary>
        public Task<Slot421MaasWheelSpinResponse> WheelSpinAsync(string requestGuid)
        {
            return RequestConveyor.MakeRequestAsync<Slot421MaasWheelSpinResponse>(_wheel,
                () => new DefaultMaasSpinRequestBase {requestGUID = requestGuid},
                JsonConvert.SerializeObject, "application/json");
        }
    }
}
