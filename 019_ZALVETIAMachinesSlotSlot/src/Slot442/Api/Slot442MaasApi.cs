/*
 * Client for the start-game, spin, free-spin and re-spin calls. Each call goes through the request
 * conveyor to a POST address under the current slot id and is deserialized into its response type.
 * The constructor builds every address once, so the slot id stays fixed for the lifetime of the
 * instance. Spin chooses its request body from a shared-storage flag, while the other calls send
 * fixed bodies.
 */
using System.Threading.Tasks;
using ApiCommunication.Network;
using ZALVETIA.Machines.Shared.Maas.Api.Dto;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.StartGame;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.FreeSpins;
using Slots.Common.API.Abstract;
using Slots.Common.API.Infra.Communicators;
using Slots.Common.API.RequestConveyor;
using Slots.Common.Network;
using ZALVETIA.Machines.Shared.Slot;
using Newtonsoft.Json;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api;

public class Slot442MaasApi : ApiBaseWithSessionCheck, ISlot442MaasApi
{
	private readonly RpcAddress _startGame;
	private readonly RpcAddress _spin;
	private readonly RpcAddress _freeSpin;
	private readonly RpcAddress _reSpin;

	private readonly ISlotSharedDataStorage _sharedDataStorage;

	public Slot442MaasApi(IRequestConveyorWithSessionCheck requestConveyor, ICurrentSlotIdStorage slotIdStorage
		, ISlotSharedDataStorage sharedDataStorage)
		: base(requestConveyor, new EmptyServerCommunicator(ServerType.Slot442))
	{
		_sharedDataStorage = sharedDataStorage;
		_startGame = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/startGame");
		_spin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/spin");
		_freeSpin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/freeSpin");
		_reSpin = CreateAddressPost($"{slotIdStorage.CurrentSlotId}/reSpin");
	}

	public async Task<Slot442MaasStartGameResponse> StartGameAsync()
	{
		// Sends an empty object with a null serializer and a form-urlencoded content type, unlike
		// the JSON calls below.
		var result = await RequestConveyor
			.MakeRequestAsync< Slot442MaasStartGameResponse>(_startGame,
				() => new object(), null, "application/x-www-form-urlencoded");

		return result;
	}

	public Task<Slot442MaasSpinResponse> SpinAsync(string betToken, string requestGuid)
	{
		// ContainsTag is checked first so that Get<bool> is called only when the tag exists. A
		// missing or false tag falls through to the plain request.
		if (_sharedDataStorage.ContainsTag("IsFastSpinFeatureEnabled") &&
			_sharedDataStorage.Get<bool>("IsFastSpinFeatureEnabled"))
		{
			// The fast-spin path sends the same bet token and GUID, plus Verbose tracking data.
			return RequestConveyor
				.MakeRequestAsync<Slot442MaasSpinResponse>(_spin,
					() => new TrackableMaasSpinRequest
					{
						betToken = betToken,
						requestGUID = requestGuid,
						trackingData = new System.Collections.Generic.Dictionary<TrackingDataType, object>
						{
							{ TrackingDataType.Verbose, true },
						}
					}, JsonConvert.SerializeObject, "application/json");
		}

		return RequestConveyor
			.MakeRequestAsync<Slot442MaasSpinResponse>(_spin,
				() => new DefaultMaasSpinRequest
				{
					betToken = betToken,
					requestGUID = requestGuid
				}, JsonConvert.SerializeObject, "application/json");
	}

	public Task<Slot442MaasFreeSpinResponse> FreeSpinAsync(string requestGuid)
	{
		// Free spin sends only the GUID and uses the base request type, which has no bet token.
		return RequestConveyor
			.MakeRequestAsync<Slot442MaasFreeSpinResponse>(_freeSpin,
				() => new DefaultMaasSpinRequestBase { requestGUID = requestGuid },
				JsonConvert.SerializeObject, "application/json");
	}

	public Task<Slot442MaasReSpinResponse> ReSpinAsync(string requestGuid)
	{
		// Re-spin uses DefaultMaasSpinRequest with only the GUID assigned.
		return RequestConveyor
			.MakeRequestAsync<Slot442MaasReSpinResponse>(_reSpin,
				() => new DefaultMaasSpinRequest { requestGUID = requestGuid },
				JsonConvert.SerializeObject, "application/json");
	}
}
