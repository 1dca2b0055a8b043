using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using Slots.Common;
using Slots.Common.FastSpin.Configuration;
using Slots.Common.FeatureChecker;

namespace ZALVETIA.Machines.Slot.Slot.Slot411.FastSpin
{
    /// <summary>
    /// Slot411's fast spins: on where the player chose them and the server gives the machine's fast spin feature
    /// (<see cref="FeatureType.Slot411FastSpin"/>, as its builder adds the fast spin's components on it).
    /// </summary>
    public class Slot411FastSpinDataProvider : FastSpinDataProvider
    {
        private readonly IFeaturesChecker _featuresChecker;

        public Slot411FastSpinDataProvider(ISlotSharedDataStorage sharedDataStorage, IEventAggregator eventAggregator, IFeaturesChecker featuresChecker,
            ICurrentSlotIdStorage currentSlotIdStorage, IFastSpinConfigurationProvider configurationProvider)
            : base(sharedDataStorage, eventAggregator, featuresChecker, currentSlotIdStorage, configurationProvider)
        {
            _featuresChecker = featuresChecker;
        }

        public override bool IsFastSpinFeatureEnabled => _isFastSpinEnabled && _featuresChecker.IsEnabled(FeatureType.Slot411FastSpin);
    }
}
