using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.FreeSpins;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.ReSpin;
using ZALVETIA.Machines.Slot.Slot.Slot455.Api.Dto.Spin;

namespace ZALVETIA.Machines.Slot.Slot.Slot455.Api.ApiService
{
    /// <summary>
    /// Fills each route's request before it is sent: a spin's bet (the bet chosen when it is sent) and GUID, a free
    /// spin's and a re-spin's GUID.
    /// </summary>
    public class Slot455MaasRequestDtoConfiguration : MaasRequestDtoConfiguration
    {
        public Slot455MaasRequestDtoConfiguration(MaasRequestDtoBuilderFactory builderFactory, GameFeatureManager featureManager)
            : base(builderFactory)
        {
            DtoForRoute<Slot455SpinRequestDto>("spin", b => b.Set(dto => dto.SpinBet = featureManager.FeatureValue).SetAutoGuid());
            DtoForRoute<Slot455FreeSpinRequestDto>("freeSpin", b => b.SetAutoGuid());
            DtoForRoute<Slot455ReSpinRequestDto>("reSpin", b => b.SetAutoGuid());
        }
    }
}
