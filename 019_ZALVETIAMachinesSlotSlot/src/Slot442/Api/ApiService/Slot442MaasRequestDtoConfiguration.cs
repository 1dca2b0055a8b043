/*
 * Sets how the request DTO for each spin-type route is filled before sending. Every route gets an
 * automatic guid, and "spin" also sets its bet. The route strings must match the ones registered
 * in the request configuration.
 */
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot442.Api.Dto.Spin;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Api.ApiService
{
    public class Slot442MaasRequestDtoConfiguration : MaasRequestDtoConfiguration
    {
        public Slot442MaasRequestDtoConfiguration(
            MaasRequestDtoBuilderFactory builderFactory,
            GameFeatureManager featureManager)
            : base(builderFactory)
        {
            DtoForRoute<Slot442SpinRequestDto>("spin", b =>
            {
                b
                    .Set(dto =>
                    {
                        // The bet is read from the feature manager inside the Set callback, not
                        // captured once in the constructor.
                        dto.SpinBet = featureManager.FeatureValue;
                    })
                    .SetAutoGuid();
            });

            // These DTOs carry only the generated guid, matching the service calls that take
            // nothing but a request guid.
            DtoForRoute<Slot442FreeSpinRequestDto>("freeSpin", b => b.SetAutoGuid());
            DtoForRoute<Slot442ReSpinRequestDto>("reSpin", b => b.SetAutoGuid());
        }
    }
}
