using Slots.Common.FeatureChecker;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Components;
using ZALVETIA.Machines.Slot.Factory.Components;

namespace ZALVETIA.Machines.Shared.Slot.Factory.Components
{
    /// <summary>The fast spin's components a machine's builder adds (its module registers them, the fast spin module by default).</summary>
    public static class FastSpinComponentsExtensions
    {
        /// <summary>
        /// The fast spin button's visibility and animation, the fast spin and the button's rest, each only for the
        /// segments whose features have the machine's fast spin feature on.
        /// </summary>
        public static SlotBootstrapper AddDefaultFastSpinComponents(this SlotBootstrapper bootstrapper, FeatureType featureType)
        {
            return bootstrapper
                .BuildComponentRegistration<DefaultFastSpinButtonVisibilityComponent>()
                .AvailableWithSegmentCondition(features => features.IsEnabled(featureType)).BuildRegistration()
                .BuildComponentRegistration<DefaultFastSpinButtonAnimationComponent>()
                .AvailableWithSegmentCondition(features => features.IsEnabled(featureType)).BuildRegistration()
                .BuildComponentRegistration<DefaultFastSpinSpinLogicComponent>()
                .AvailableWithSegmentCondition(features => features.IsEnabled(featureType)).BuildRegistration()
                .BuildComponentRegistration<DefaultFastSpinIdlingComponent>()
                .AvailableWithSegmentCondition(features => features.IsEnabled(featureType)).BuildRegistration();
        }
    }
}
