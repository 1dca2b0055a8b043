/*
 * Builds slot 399 by taking every registration from Slot361Builder with Slot399MaasBuilderModule
 * as the module. It then adds the default fast-spin components for the fixed
 * FeatureType.Slot399FastSpin value.
 */
using ZALVETIA.Machines.Shared.Analytics.Maas.V7;
using ZALVETIA.Machines.Shared.Environment.Factory;
using ZALVETIA.Machines.Shared.Layout.FinalSpin.Components;
using ZALVETIA.Machines.Shared.Layout.Footer;
using ZALVETIA.Machines.Shared.Layout.MessageUpdateProcessor.UpdateProcessors;
using ZALVETIA.Machines.Shared.Network.NetworkMessagesSender;
using ZALVETIA.Machines.Shared.Network.NetworkMessagesSender.Common;
using ZALVETIA.Machines.Shared.Payload.Features.Processor;
using ZALVETIA.Machines.Shared.Payload.MessageProcessors;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Reels.CustomReelsAnimations.Components;
using ZALVETIA.Machines.Shared.Reels.CustomReelsAnimations.ReelAnimation.IconsMoverHandlers;
using ZALVETIA.Machines.Shared.Response.ResponseParser;
using ZALVETIA.Machines.Shared.Slot.Components.AnimMultiReelEngine.Maas;
using ZALVETIA.Machines.Shared.Slot.Factory;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.ReelSkinLogic;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.State;
using ZALVETIA.Machines.Shared.Slot.SomeScatAnimation;
using ZALVETIA.Machines.Shared.Slot.SoundsComponents;
using ZALVETIA.Machines.Shared.Slot.SpecialFeatures.Films.Components;
using ZALVETIA.Machines.Shared.Slot.SwitchWindow;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.Components.Scatters;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Reels.AnimationPhase;
using ZALVETIA.Machines.Slot.Slot.Slot311.FakeReels.Component;
using ZALVETIA.Machines.Shared.Slot.Components.AnimMultiReelEngine.Maas.Response;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine.Transitions;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Shared.Reels.AnimationPhases.ShowWildsMultipliedAnimation;
using ZALVETIA.Machines.Shared.Reels.Components.ShowWildsMultipliedAnimation;
using ZALVETIA.Machines.Shared.Response.ResponseParser.Features;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// Slot 399 builder.
    /// </summary>
    public class Slot399Builder : Slot361Builder<Slot.Slot399.Slot399MaasBuilderModule>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="bootstrapper">Bootstrapper.</param>
        public Slot399Builder(SlotBootstrapper bootstrapper)
            : base(bootstrapper)
        {
        }

        /// <inheritdoc />
        protected override void AddComponentsInternal()
        {
            // All of Slot361Builder's registrations run first, and the fast-spin components are
            // added only afterwards.
            base.AddComponentsInternal();

            // The feature type is a fixed FeatureType member. The 384 builder looks its type up
            // from the current slot id, and the 390 builder takes it from a virtual method. The
            // name is fully qualified because no using directive for Slots.Common.FeatureChecker
            // appears in this file.
            Bootstrapper.AddDefaultFastSpinComponents(Slots.Common.FeatureChecker.FeatureType.Slot399FastSpin);
        }
    }
}
