using Slots.Common.FeatureChecker;
using ZALVETIA.Machines.Shared.Slot.BuyBonus.Module;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot;

namespace ZALVETIA.Machines.Shared.Slot.Factory.Components
{
    /// <summary>The buy bonus' components a machine's builder adds.</summary>
    public static class BuyBonusComponentsExtensions
    {
        /// <summary>
        /// Keeps the machine's buy bonus feature in the holder its parts read (its module registers the buy bonus'
        /// configuration, which registers the holder).
        /// </summary>
        public static SlotBootstrapper AddBuyBonusComponents(this SlotBootstrapper bootstrapper, FeatureType featureType)
        {
            bootstrapper.Resolve<SlotBuyBonusFeatureTypeHolder>()
                .SetFeatureType(bootstrapper.Resolve<ICurrentSlotIdStorage>().CurrentSlotId, featureType);
            return bootstrapper;
        }
    }
}
