/*
 * Configures the Slot222 machine through the bootstrapper-driven IoC builder, with
 * Slot222BuilderModule as the module type. AddComponentsInternal lets the base register its
 * component set first and then edits that set. It removes the common wild activator, places two
 * components relative to LandedIconComponent, and appends a chain of extra component types,
 * several of them shared with Slot213 and Slot203.
 */
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot203;
using ZALVETIA.Machines.Slot.Slot.Slot213.Components;
using ZALVETIA.Machines.Slot.Slot.Slot222;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot222Builder : MultiEngineGameStateMachineIocBuilder<Slot222BuilderModule>
    {
        /// <summary>
        /// Passes the bootstrapper to the base; every later component edit goes through it as
        /// Bootstrapper.
        /// </summary>
        public Slot222Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            // Must stay first so that the removal and insertions below act on the set the base has
            // registered.
            base.AddComponentsInternal();
            Bootstrapper.RemoveComponent<CommonWildActivatorComponent>();
            // Both InsertAfter calls involve LandedIconComponent, so their order affects the
            // resulting sequence.
            Bootstrapper.InsertAfter<LandedIconComponent, ScaleComponent>();
            Bootstrapper.InsertAfter<Slot222SwapIconsComponent, LandedIconComponent>();
            // Each AddComponent returns the bootstrapper, which allows the chain. Only the
            // reel-engine entry is given an argument, 0.
            Bootstrapper
                    .AddComponent<MultiEngineDefaultReelEngineComponent>(0)
                    .AddComponent<CustomBackgroundComponent>()
                    .AddComponent<Slot213RocksParticleComponent>()
                    .AddComponent<TotalWinAnimationComponent>()
                    .AddComponent<StartSlotPopupComponent>()
                    .AddComponent<Slot203JackpotTooltipComponent>()
                    .AddComponent<Slot222WheelFeatureAnimationController>()
                    .AddComponent<AlternativeFreeSpinsBgSoundComponent>()
                    .AddComponent<RandomSlotSoundsComponent>()
                    .AddComponent<CompositeLandingAnimatorComponent>();
        }
    }
}
