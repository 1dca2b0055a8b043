/*
 * Sets how the request pipeline fills each route's request DTO. Spin gets its bet from
 * GameFeatureManager plus an automatic GUID, while freeSpin and reSpin get only the GUID. There is
 * no entry for start, whose route takes no DTO.
 */
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot417.Api.Dto.Spin;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Api.ApiService
{
    public class Slot417MaasRequestDtoConfiguration : MaasRequestDtoConfiguration
    {
        public Slot417MaasRequestDtoConfiguration(
            MaasRequestDtoBuilderFactory builderFactory, GameFeatureManager featureManager) : base(builderFactory)
        {
            DtoForRoute<Slot417SpinRequestDto>("spin", b =>
            {
                // FeatureValue is read inside the lambda, so each fill uses the manager's value at
                // that moment rather than its value at construction.
                b.Set(dto => dto.SpinBet = featureManager.FeatureValue)
                    .SetAutoGuid();
            });
            
            DtoForRoute<Slot417FreeSpinRequestDto>("freeSpin", b =>
            {
                b.SetAutoGuid();
            });
            
            DtoForRoute<Slot417ReSpinRequestDto>("reSpin", b =>
            {
                b.SetAutoGuid();
            });
        }
    }
}
