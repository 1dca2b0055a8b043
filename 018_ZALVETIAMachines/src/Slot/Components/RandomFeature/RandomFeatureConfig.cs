using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Components.RandomFeature
{
    /// <summary>
    /// How a slot's random feature works: the icon that triggers it, the feature's id, the panel's item count and
    /// the timings of its prize moves, and the features the panel holds.
    /// </summary>
    public class RandomFeatureConfig<TFeatureItem> where TFeatureItem : IRandomFeatureItem
    {
        public RandomFeatureConfig(int iconChecksum, int featureId, int itemsCount, int prizeMoveDuration,
            int prizeAnimDuration, int moveOffset, IList<RandomFeatureIconMapping<TFeatureItem>> iconMapping)
        {
            IconChecksum = iconChecksum;
            FeatureId = featureId;
            ItemsCount = itemsCount;
            PrizeMoveDuration = prizeMoveDuration;
            PrizeAnimDuration = prizeAnimDuration;
            MoveOffset = moveOffset;
            Features = iconMapping.Select(mapping => mapping.Feature).ToList();
        }

        public int IconChecksum { get; }

        public int FeatureId { get; }

        public int ItemsCount { get; }

        public int PrizeMoveDuration { get; }

        /// <summary>How long a holder takes to pass one cell (the prize move's duration).</summary>
        public int SingleMoveDuration => PrizeMoveDuration;

        /// <summary>How many features enter the panel each spin (invented: no file gives it; the panel moves one cell a spin).</summary>
        public int EverySpinTurnoverCount => 1;

        public int PrizeAnimDuration { get; }

        public int MoveOffset { get; }

        /// <summary>The panel's features, in the mapping's order.</summary>
        public IList<TFeatureItem> Features { get; }
    }

    /// <summary>One feature of the random feature panel.</summary>
    public class RandomFeatureIconMapping<TFeatureItem> where TFeatureItem : IRandomFeatureItem
    {
        public RandomFeatureIconMapping(TFeatureItem feature)
        {
            Feature = feature;
        }

        public TFeatureItem Feature { get; }
    }
}
