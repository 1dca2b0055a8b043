/*
 * Reuses everything from Slot369Builder and changes only how fast-spin components are registered.
 * Each of four default fast-spin components is registered through BuildComponentRegistration with
 * a segment condition on the fast-spin feature type from SlotFeaturesDependencyConstantsProvider,
 * then finished with BuildRegistration.
 */
using ZALVETIA.Machines.Shared.Environment.Factory;
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Factory;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Components;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotFeatures;
using ZALVETIA.Machines.Slot.Components.CashIcons;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot369.Modules;
using ZALVETIA.Machines.Slot.Slot.Slot369.Reels;
using ZALVETIA.Machines.Slot.Slot.Slot394.Components;
using ZALVETIA.Machines.Slot.Slot.Slot394.Footer.FreeSpinIndicator;
using ZALVETIA.Machines.Slot.Slot.Slot394.Slot394SocialJackpot;
using ZALVETIA.Machines.Slot.Slot.Slot394.Slot394SocialJackpot.Component;
using ZALVETIA.Machines.Slot.Slot.Slot394.SlotSwitch;
using Slots.Common.FeatureChecker;
using Strategies.Common.SlotsStrategies;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot394Builder : Slot369Builder
    {
        public Slot394Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        /// <summary>
        /// Overrides the base's fast-spin step without calling the base version, so only these four
        /// registrations are made by this step.
        /// </summary>
        protected override void AddFastSpinComponents()
        {
            // All four registrations share the same condition on
            // SlotFeaturesDependencyConstantsProvider.FastSpinFeatureType. A component added here
            // should repeat that condition and end its chain with BuildRegistration like the
            // others.
            Bootstrapper.BuildComponentRegistration<DefaultFastSpinButtonVisibilityComponent>()
                .AvailableWithSegmentCondition(f => f.IsEnabled(SlotFeaturesDependencyConstantsProvider.FastSpinFeatureType)).BuildRegistration();
            Bootstrapper.BuildComponentRegistration<DefaultFastSpinButtonAnimationComponent>()
                .AvailableWithSegmentCondition(f => f.IsEnabled(SlotFeaturesDependencyConstantsProvider.FastSpinFeatureType)).BuildRegistration();
            Bootstrapper.BuildComponentRegistration<DefaultFastSpinSpinLogicComponent>()
                .AvailableWithSegmentCondition(f => f.IsEnabled(SlotFeaturesDependencyConstantsProvider.FastSpinFeatureType)).BuildRegistration();
            Bootstrapper.BuildComponentRegistration<DefaultFastSpinIdlingComponent>()
                .AvailableWithSegmentCondition(f => f.IsEnabled(SlotFeaturesDependencyConstantsProvider.FastSpinFeatureType)).BuildRegistration();
        }
    }
}
