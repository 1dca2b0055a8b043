/*
 * Tells the request layer how to fill DTOs per route. For "spin" it sets SpinBet from the feature
 * manager's FeatureValue plus an automatic guid, and for "freeSpin" it sets only the guid. Route
 * names must match those registered in Slot450MaasRequestConfiguration.
 */
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.Spin;
using ZALVETIA.Machines.Slot.Slot.Slot450.Api.Dto.FreeSpins;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Api.ApiService
{
    public class Slot450MaasRequestDtoConfiguration : MaasRequestDtoConfiguration
    {
        public Slot450MaasRequestDtoConfiguration(MaasRequestDtoBuilderFactory builderFactory, GameFeatureManager featureManager) : base(builderFactory)
        {
            DtoForRoute<Slot450SpinRequestDto>("spin", b =>
                b.Set(dto => dto.SpinBet = featureManager.FeatureValue)
                    .SetAutoGuid());

            DtoForRoute<Slot450FreeSpinRequestDto>("freeSpin", b => 
                b.SetAutoGuid());
        }
    }
}
