/*
 * Registers the random wild and walking wild conditions under their constant keys, so the shared
 * condition provider can evaluate them by key.
 */
using ZALVETIA.Machines.Shared.Slot.Common;
using ZALVETIA.Machines.Slot.Slot.Slot214.Moving;

namespace ZALVETIA.Machines.Slot.Slot.Slot214.Features
{
    public class Slot214ConditionProviderComponent : ConditionProviderComponent
    {
        protected override void RegisterProviders(IConditionProvider provider)
        {
            provider.RegisterCondition(Slot214Constants.RandomWildActive, new Slot214RandomWildCondition());
            provider.RegisterCondition(Slot214Constants.WalkingWildActive, new Slot214WalkingWildCondition());
        }
    }
}
