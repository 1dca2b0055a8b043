/*
 * Defines how the request DTO for each spin-type route is filled before sending. The route strings
 * match those registered in the request configuration. The start route has no DTO entry here.
 */
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot424.Api.Dto.Spin;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Api.ApiService;

public class Slot424MaasRequestDtoConfiguration : MaasRequestDtoConfiguration
{
    public Slot424MaasRequestDtoConfiguration(MaasRequestDtoBuilderFactory builderFactory, GameFeatureManager featureManager) : base(builderFactory)
    {
        // The spin bet comes from the feature manager's FeatureValue, read inside the setter
        // lambda rather than at registration, and the route also gets an automatic guid.
        DtoForRoute<Slot424SpinRequestDto>("spin", b => 
            b.Set(dto => dto.SpinBet = featureManager.FeatureValue).SetAutoGuid());
        // Free spin and re-spin DTOs carry only an automatic guid, matching the guid-only service
        // calls they feed.
        DtoForRoute<Slot424FreeSpinRequestDto>("freeSpin", b => b.SetAutoGuid());
        DtoForRoute<Slot424ReSpinRequestDto>("reSpin", b => b.SetAutoGuid());
    }
}
