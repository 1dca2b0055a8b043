/*
 * Sets how request bodies are filled for the Slot421 routes. A "spin" request gets its SpinBet
 * from the game feature manager plus an automatic guid. A "freeSpin" request gets only the guid.
 */
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot421.Api.Dto.Spin;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Api.ApiService
{
    public class Slot421MaasRequestDtoConfiguration : MaasRequestDtoConfiguration
    {
        public Slot421MaasRequestDtoConfiguration(MaasRequestDtoBuilderFactory builderFactory, GameFeatureManager featureManager) : base(builderFactory)
        {
            // The setter lambda captures featureManager, so FeatureValue is read each time the
            // setter runs, not at construction.
            DtoForRoute<Slot421SpinRequestDto>("spin", b => b
                .Set(dto => dto.SpinBet = featureManager.FeatureValue)
                .SetAutoGuid());

            // No bet is set for free spins; only the generated guid is added.
            DtoForRoute<Slot421FreeSpinRequestDto>("freeSpin", b => b
                .SetAutoGuid());
        }
    }
}
