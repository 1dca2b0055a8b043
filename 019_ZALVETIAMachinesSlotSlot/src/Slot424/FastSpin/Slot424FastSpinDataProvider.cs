/*
 * Narrows fast-spin availability for this slot. IsFastSpinFeatureEnabled is true only when the
 * base class's _isFastSpinEnabled flag is set and the feature checker reports Slot424FastSpin as
 * enabled. Both conditions are checked again on every read of the property.
 */
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using Slots.Common;
using Slots.Common.FastSpin.Configuration;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.FastSpin
{
    public class Slot424FastSpinDataProvider : FastSpinDataProvider
    {
        private readonly IFeaturesChecker _featuresChecker;

        public Slot424FastSpinDataProvider(ISlotSharedDataStorage sharedDataStorage, IEventAggregator eventAggregator, IFeaturesChecker featuresChecker, ICurrentSlotIdStorage currentSlotIdStorage, IFastSpinConfigurationProvider configurationProvider) : base(sharedDataStorage, eventAggregator, featuresChecker, currentSlotIdStorage, configurationProvider)
        {
            _featuresChecker = featuresChecker;
        }

        public override bool IsFastSpinFeatureEnabled
        {
            get { return CheckFastSpinSegment(); }
        }

        private bool CheckFastSpinSegment()
        {
            return _isFastSpinEnabled && _featuresChecker.IsEnabled(FeatureType.Slot424FastSpin);
        }
    }
}
