/*
 * Sets how each spin route's request object is filled, keyed by the same route names that the
 * request configuration registers.
 */
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Maas.Request.Builder;
using ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot367.Api.Dto.Spin;

namespace ZALVETIA.Machines.Slot.Slot.Slot367.Api.ApiService
{
    /// <summary>The routes' requests (as 424's): the spin's bet and guid; the free spin's and re-spin's guid alone.</summary>
    public class Slot367MaasRequestDtoConfiguration : MaasRequestDtoConfiguration
    {
        public Slot367MaasRequestDtoConfiguration(MaasRequestDtoBuilderFactory builderFactory, GameFeatureManager featureManager) : base(builderFactory)
        {
            // The bet is taken from featureManager.FeatureValue, not from the caller, and
            // SetAutoGuid fills RequestGuid.
            DtoForRoute<Slot367SpinRequestDto>("spin", b => b.Set(dto => dto.SpinBet = featureManager.FeatureValue).SetAutoGuid());
            // Free spins and re-spins set only the guid, so SpinBet stays 0, and their handlers
            // never read it.
            DtoForRoute<Slot367SpinRequestDto>("freeSpin", b => b.SetAutoGuid());
            DtoForRoute<Slot367SpinRequestDto>("reSpin", b => b.SetAutoGuid());
        }
    }
}
