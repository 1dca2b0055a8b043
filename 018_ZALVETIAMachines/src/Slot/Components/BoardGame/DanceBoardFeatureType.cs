/*
 * Treats a feature id and its upgraded id as one feature type. IsPresent looks for either id in a
 * list, and IsEqual matches either one.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    public class DanceBoardFeatureType
    {
        public int FeatureId { get; }
        public int UpgradedFeatureId { get; }

        public DanceBoardFeatureType(int featureId, int upgradedFeatureId)
        {
            FeatureId = featureId;
            UpgradedFeatureId = upgradedFeatureId;
        }

        public bool IsPresent(IList<int> list) => list.Contains(FeatureId) || list.Contains(UpgradedFeatureId);

        /// <summary>
        /// With ids 4 and 9, both 4 and 9 return true.
        /// </summary>
        public bool IsEqual(int featureId) => FeatureId == featureId || UpgradedFeatureId == featureId;
    }
}
