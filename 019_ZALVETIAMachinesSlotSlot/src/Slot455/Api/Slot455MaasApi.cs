/*
 * Sends this slot's server calls (start game, spin, free spin, respin and bonus pick) through the
 * session-checking request conveyor and returns the typed response of each call. Each endpoint
 * address is built once in the constructor from the current slot id, so an object keeps the id it
 * read when it was constructed. Every call except StartGameAsync serializes its body with
 * JsonConvert.SerializeObject and sends the caller's request GUID. SpinAsync also reads shared
 * data storage on each call to decide whether to attach fast-spin tracking data.
 */
using System.Threading.Tasks;
using ApiCommunication.API.Infra.Communicators;
using ApiCommunication.Network;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.BonusGame;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.StartGame;
using Newtonsoft.Json;
using Slots.Common.API.Abstract;
using Slots.Common.API.Infra.Communicators;
using Slots.Common.API.RequestConveyor;
using Slots.Common.Network;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api
{
    public class Slot455MaasApi : ApiBaseWithSessionCheck, ISlot455MaasApi
    {
        private readonly RpcAddress _startGame;
        private readonly RpcAddress _spin;
        private readonly RpcAddress _freeSpin;
        private readonly RpcAddress _reSpin;
        private readonly RpcAddress _playBonus;
        /// <summary>
        /// Read on every SpinAsync call, so a change to the fast-spin flag takes effect on the next
        /// spin.
        /// </summary>
        private readonly ISlotSharedDataStorage _sharedDataStorage;

        public Slot455MaasApi(
            IRequestConveyorWithSessionCheck requestConveyor,
            ICurrentSlotIdStorage slotIdStorage,
            ISlotSharedDataStorage sharedDataStorage) : base(requestConveyor, new EmptyServerCommunicator(ServerType.Machine))
        {
            _sharedDataStorage = sharedDataStorage;

            // Each address is the slot id followed by the action name; for example, a slot id of
            // 455 gives "455/startGame" here and "455/spin" below.
            _startGame = CreateAddressPost(string.Format("{0}/startGame", slotIdStorage.CurrentSlotId));
            _spin = CreateAddressPost(string.Format("{0}/spin", slotIdStorage.CurrentSlotId));
            _freeSpin = CreateAddressPost(string.Format("{0}/freeSpin", slotIdStorage.CurrentSlotId));
            _reSpin = CreateAddressPost(string.Format("{0}/reSpin", slotIdStorage.CurrentSlotId));
            _playBonus = CreateAddressPost(string.Format("{0}/playBonusGame", slotIdStorage.CurrentSlotId));
        }

        public async Task<Slot455MaasStartGameResponse> StartGameAsync()
        {
            // The body is an empty object, and unlike the other calls no serializer argument is
            // passed.
            return await RequestConveyor.MakeRequestAsync<Slot455MaasStartGameResponse>(_startGame, () => new object());
        }
        
        public Task<Slot455MaasSpinResponse> SpinAsync(string betToken, string requestGuid)
        {
            // The flag is read only when its tag exists. A missing tag, or a stored false, sends
            // the plain request.
            if (_sharedDataStorage.ContainsTag("IsFastSpinFeatureEnabled")
                && _sharedDataStorage.Get<bool>("IsFastSpinFeatureEnabled") == true)
            {
                // The tracking dictionary carries one entry marking fast spin as enabled. The bet
                // token and GUID are set the same way as in the plain branch.
                return RequestConveyor.MakeRequestAsync<Slot455MaasSpinResponse>(_spin, () => new TrackableMaasSpinRequest
                {
                    betToken = betToken,
                    requestGUID = requestGuid,
                    trackingData = new System.Collections.Generic.Dictionary<TrackingDataType, object>()
                    {
                        { TrackingDataType.IsFastSpinEnabled, true }
                    }
                }, JsonConvert.SerializeObject);
            }
            else
            {
                return RequestConveyor.MakeRequestAsync<Slot455MaasSpinResponse>(_spin, () => new DefaultMaasSpinRequest
                {
                    betToken = betToken,
                    requestGUID = requestGuid
                }, JsonConvert.SerializeObject);
            }
        }

        public Task<Slot455MaasFreeSpinResponse> FreeSpinAsync(string requestGuid)
        {
            // A free spin sends only the GUID, using the base request type, which has no bet
            // token.
            return RequestConveyor.MakeRequestAsync<Slot455MaasFreeSpinResponse>(_freeSpin, () => new DefaultMaasSpinRequestBase
            {
				requestGUID = requestGuid
			}, JsonConvert.SerializeObject);
        }

        public Task<Slot455MaasReSpinResponse> ReSpinAsync(string requestGuid)
        {
            // A respin reuses DefaultMaasSpinRequest but sets only requestGUID, so betToken is
            // left unset.
            return RequestConveyor.MakeRequestAsync<Slot455MaasReSpinResponse>(_reSpin, () => new DefaultMaasSpinRequest
            {
                requestGUID = requestGuid
            }, JsonConvert.SerializeObject);
        }

        /// <summary>
        /// pickId is passed through without any range check in this method.
        /// </summary>
        public Task<Slot455BonusResponse> PlayBonusAsync(int pickId, string requestGuid)
        {
	        // The picked item goes as the request's choice, next to the request GUID.
	        return RequestConveyor.MakeRequestAsync<Slot455BonusResponse>(_playBonus, () => new Slot455PickBonusRequest
	        {
		        choice = pickId,
		        requestGUID = requestGuid
	        }, JsonConvert.SerializeObject);
	    }
    }
}
