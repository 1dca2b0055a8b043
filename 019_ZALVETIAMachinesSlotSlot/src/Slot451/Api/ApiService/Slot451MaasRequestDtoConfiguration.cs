/*
 * Describes how the request DTO for each spin-like route is filled before it is sent. The route
 * names must match those in the request route configuration. Every DTO gets an automatic request
 * GUID. The spin DTO also takes its bet from the game feature manager. The mini-game DTO also
 * takes the player's choice from shared slot storage.
 */
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.MiniGame;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.Spin;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Api.ApiService
{
    public class Slot451MaasRequestDtoConfiguration : MaasRequestDtoConfiguration
    {
        private readonly ISlotSharedDataStorage _sharedDataStorage;

        public Slot451MaasRequestDtoConfiguration(ISlotSharedDataStorage sharedDataStorage, MaasRequestDtoBuilderFactory builderFactory, GameFeatureManager featureManager) : base(builderFactory)
        {
            _sharedDataStorage = sharedDataStorage;
            
            // The lambda reads FeatureValue when each DTO is built, so the bet reflects the
            // feature manager's value at the moment of the request.
            DtoForRoute<Slot451SpinRequestDto>("spin", b => b.Set(dto => dto.SpinBet = featureManager.FeatureValue).SetAutoGuid());
            DtoForRoute<Slot451FreeSpinRequestDto>("freeSpin", b => b.SetAutoGuid());
            DtoForRoute<Slot451ReSpinRequestDto>("reSpin", b => b.SetAutoGuid());
            // Reads the int stored under "MiniGameChoice", passing -2 as the fallback, and stores
            // it as a string. For example, a stored 1 is sent as "1".
            DtoForRoute<Slot451MiniGameRequestDto>("miniGame", b => b.Set(dto => dto.choice = _sharedDataStorage.Get<int>("MiniGameChoice", -2).ToString()).SetAutoGuid());
        }
    }
}
