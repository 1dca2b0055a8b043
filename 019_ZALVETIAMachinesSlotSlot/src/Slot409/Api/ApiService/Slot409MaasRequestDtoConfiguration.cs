using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Managers;
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.FreeSpin;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.ReSpins;
using ZALVETIA.Machines.Slot.Slot.Slot409.Api.Dto.Spin;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Api.ApiService
{
    /// <summary>
    /// The request DTOs of the machine's routes (its request configuration's "spin", "freeSpin", "reSpin"): the spin's
    /// bet the feature's value as the spin goes, each with its own request guid.
    /// </summary>
    public class Slot409MaasRequestDtoConfiguration : MaasRequestDtoConfiguration
    {
        public Slot409MaasRequestDtoConfiguration(MaasRequestDtoBuilderFactory builderFactory, GameFeatureManager featureManager)
            : base(builderFactory)
        {
            DtoForRoute<Slot409SpinRequestDto>("spin", b => b.Set(dto => dto.SpinBet = featureManager.FeatureValue).SetAutoGuid());
            DtoForRoute<Slot409FreeSpinRequestDto>("freeSpin", b => b.SetAutoGuid());
            DtoForRoute<Slot409ReSpinRequestDto>("reSpin", b => b.SetAutoGuid());
        }
    }
}
