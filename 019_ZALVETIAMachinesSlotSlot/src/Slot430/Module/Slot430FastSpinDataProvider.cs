using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using Slots.Common;
using Slots.Common.FastSpin.Configuration;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Slot.Slot430.Module
{
    /// <summary>
    /// Slot430's fast spin data: the player's choice while the
    /// shared fast spin feature is on, as 409's, while its builder shows the fast spin's button on its own feature.
    /// </summary>
    public class Slot430FastSpinDataProvider : FastSpinDataProvider
    {
        public Slot430FastSpinDataProvider(ISlotSharedDataStorage sharedDataStorage, IEventAggregator eventAggregator,
            IFeaturesChecker featuresChecker, ICurrentSlotIdStorage currentSlotIdStorage, IFastSpinConfigurationProvider configurationProvider)
            : base(sharedDataStorage, eventAggregator, featuresChecker, currentSlotIdStorage, configurationProvider)
        {
        }
    }
}
