/*
 * Narrows fast-spin availability for this slot. The feature counts as enabled only when the base
 * provider's _isFastSpinEnabled flag is set and the feature checker also reports the fast-spin
 * feature type enabled.
 */
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using Slots.Common;
using Slots.Common.FastSpin.Configuration;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.FastSpin
{
    public class Slot409FastSpinDataProvider : FastSpinDataProvider
    {
        private readonly IFeaturesChecker _featuresChecker;

        public Slot409FastSpinDataProvider(
            ISlotSharedDataStorage sharedDataStorage,
            IEventAggregator eventAggregator,
            IFeaturesChecker featuresChecker,
            ICurrentSlotIdStorage currentSlotIdStorage,
            IFastSpinConfigurationProvider configurationProvider)
            : base(sharedDataStorage, eventAggregator, featuresChecker, currentSlotIdStorage, configurationProvider)
        {
            _featuresChecker = featuresChecker;
        }

        /// <summary>
        /// Recomputed on every read, so a change in either input shows up at once.
        /// </summary>
        public override bool IsFastSpinFeatureEnabled => CheckFastSpinSegment();

        private bool CheckFastSpinSegment()
        {
            // && skips the feature-checker call whenever the flag is false.
            return _isFastSpinEnabled && _featuresChecker.IsEnabled(SlotFeaturesDependencyConstantsProvider
                .FastSpinFeatureType);
        }
    }
}
