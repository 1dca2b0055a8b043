/*
 * Turns a spin's wheel prizes into trigger infos for the random-feature component. Prize slots 1
 * to 5 are read as panel positions 0 to 4, and slot 0 is never read. Each won slot yields one
 * trigger with the configured feature whose type the helper maps that prize to.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Components.RandomFeature;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.WheelFeature
{
    internal class Slot197WheelFeatureDetector : IRandomFeatureDetector<IWheelFeatureItem>
    {
        private readonly RandomFeatureConfig<IWheelFeatureItem> _featureConfig;
        private readonly IPrizeStateHelper _stateHelper;

        public Slot197WheelFeatureDetector(RandomFeatureConfig<IWheelFeatureItem> featureConfig, IPrizeStateHelper stateHelper)
        {
            _featureConfig = featureConfig;
            _stateHelper = stateHelper;
        }

        public IList<RandomFeatureTriggerInfo<IWheelFeatureItem>> DetectFeatures(SpinResponse response)
        {
            var collectedFeatures = new List<RandomFeatureTriggerInfo<IWheelFeatureItem>>();

            var prizes = response.GetWheelFeature();

            for (int i = 0; i < 5; ++i)
            {
                // Requires at least six prizes; for example, a won prize at slot 3 becomes a
                // trigger at position 2.
                WheelPrize prize = prizes[i + 1];
                if (prize.Won)
                {
                    // First throws if no configured feature has the mapped type.
                    IWheelFeatureItem item = _featureConfig.Features.First(f => f.FeatureType == _stateHelper.GetFeatureTypeForWheelPrize(prize));
                    collectedFeatures.Add(new RandomFeatureTriggerInfo<IWheelFeatureItem>(item, i, 0));
                }
            }

            return collectedFeatures;
        }
    }
}
