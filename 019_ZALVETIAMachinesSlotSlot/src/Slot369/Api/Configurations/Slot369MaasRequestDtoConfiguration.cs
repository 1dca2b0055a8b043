/*
 * Describes how each spin route's request DTO is filled: a paid spin takes the feature manager's
 * current value as its bet, and all three routes get a generated guid.
 */
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;

namespace ZALVETIA.Machines.Slot.Slot.Slot369.Api.Configurations
{
    /// <summary>The routes' requests: a spin at the current bet, each with its guid.</summary>
    public class Slot369MaasRequestDtoConfiguration : MaasRequestDtoConfiguration
    {
        public Slot369MaasRequestDtoConfiguration(MaasRequestDtoBuilderFactory builderFactory, GameFeatureManager featureManager) : base(builderFactory)
        {
            DtoForRoute<Slot369SpinRequestDto>("spin", b => b.Set(dto => dto.SpinBet = featureManager.FeatureValue).SetAutoGuid());
            DtoForRoute<Slot369SpinRequestDto>("freeSpin", b => b.SetAutoGuid());
            // Uses the request configuration's constant, so the route names of the two
            // configurations stay equal.
            DtoForRoute<Slot369SpinRequestDto>(Slot369MaasRequestConfiguration.WheelSpinRoute, b => b.SetAutoGuid());
        }
    }
}
