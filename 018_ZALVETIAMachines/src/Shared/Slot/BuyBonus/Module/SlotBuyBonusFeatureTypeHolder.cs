using System.Collections.Generic;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Shared.Slot.BuyBonus.Module
{
    /// <summary>
    /// The feature that turns each machine's buy bonus on, as its builder adds the buy bonus' components.
    /// </summary>
    public class SlotBuyBonusFeatureTypeHolder
    {
        private readonly Dictionary<int, FeatureType> _featureTypes = new Dictionary<int, FeatureType>();

        public void SetFeatureType(int slotId, FeatureType featureType) => _featureTypes[slotId] = featureType;

        public FeatureType GetFeatureType(int slotId) => _featureTypes[slotId];
    }
}
