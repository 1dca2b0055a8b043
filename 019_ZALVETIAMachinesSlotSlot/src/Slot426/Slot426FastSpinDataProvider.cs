/*
 * Fast-spin data provider that narrows the base class's enabled state. Fast spin counts as enabled
 * only when the inherited _isFastSpinEnabled field is set and the features checker reports Slot426
 * as enabled.
 */
using Slots.Common;
using Slots.Common.FastSpin.Configuration;
using Slots.Common.FeatureChecker;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Slot.Slot.Slot383;

namespace ZALVETIA.Machines.Slot.Slot.Slot426
{
    public class Slot426FastSpinDataProvider : FastSpinDataProvider
    {
        private readonly IFeaturesChecker _featuresChecker;

        public Slot426FastSpinDataProvider(ISlotSharedDataStorage sharedDataStorage, 
            IEventAggregator eventAggregator, 
            IFeaturesChecker featuresChecker, 
            ICurrentSlotIdStorage currentSlotIdStorage, 
            IFastSpinConfigurationProvider configurationProvider) 
            : base(sharedDataStorage, eventAggregator, featuresChecker, currentSlotIdStorage, configurationProvider)
        {
            // The checker goes to the base constructor and is also kept here, so this class can
            // query it itself.
            _featuresChecker = featuresChecker;
        }

        /// <summary>
        /// Recomputed on every read, so a change to either input shows at once. Example: field true
        /// with the feature off gives false.
        /// </summary>
        public override bool IsFastSpinFeatureEnabled => CheckFastSpinSegment();

        private bool CheckFastSpinSegment()
        {
            return _isFastSpinEnabled && _featuresChecker.IsEnabled(FeatureType.Slot426);
        }
    }
}
