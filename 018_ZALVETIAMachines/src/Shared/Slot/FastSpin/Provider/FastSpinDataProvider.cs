using Slots.Common;
using Slots.Common.FastSpin.Configuration;
using Slots.Common.FeatureChecker;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;

namespace ZALVETIA.Machines.Shared.Slot.FastSpin.Provider
{
    /// <summary>
    /// Whether the slot's spins play fast: the player's choice, kept in the slot's shared data under
    /// <see cref="FastSpinEnabledTag"/>, while the server turns the fast spin feature on (a machine names its own
    /// feature by overriding <see cref="IsFastSpinFeatureEnabled"/>); the fast spin button changes the choice.
    /// </summary>
    public class FastSpinDataProvider
    {
        /// <summary>The shared data's tag of the player's choice (the name the MAAS machines' APIs read it by).</summary>
        public const string FastSpinEnabledTag = "IsFastSpinFeatureEnabled";

        protected bool _isFastSpinEnabled;

        private readonly IFeaturesChecker _featuresChecker;
        private readonly ISlotSharedDataStorage _sharedDataStorage;

        public FastSpinDataProvider(ISlotSharedDataStorage sharedDataStorage, IEventAggregator eventAggregator,
            IFeaturesChecker featuresChecker, ICurrentSlotIdStorage currentSlotIdStorage,
            IFastSpinConfigurationProvider configurationProvider)
        {
            _sharedDataStorage = sharedDataStorage;
            _isFastSpinEnabled = sharedDataStorage.Get(FastSpinEnabledTag, false);
            _featuresChecker = featuresChecker;
        }

        public virtual bool IsFastSpinFeatureEnabled =>
            _isFastSpinEnabled && _featuresChecker.IsEnabled(SlotFeaturesDependencyConstantsProvider.FastSpinFeatureType);

        /// <summary>Whether the player chose fast spins (whatever the server's feature says).</summary>
        public bool IsFastSpinChosen => _isFastSpinEnabled;

        /// <summary>The player's choice, kept in the slot's shared data; the next spin plays by it.</summary>
        public void SetFastSpinEnabled(bool enabled)
        {
            _isFastSpinEnabled = enabled;
            _sharedDataStorage.Set(FastSpinEnabledTag, enabled);
        }
    }
}
