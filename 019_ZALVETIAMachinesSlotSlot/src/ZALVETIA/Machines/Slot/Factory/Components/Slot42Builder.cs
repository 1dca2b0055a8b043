/*
 * Builds the Slot42 machine from the dynamic state-machine defaults with Slot42BuilderModule. It
 * drops CommonWildActivatorComponent and adds AlternativeFreeSpinsBgSoundComponent.
 */
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Actions.Lines.Animations;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Factory.Components;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot42Builder : DynamicGameStateMachineIocBuilder<Slot42BuilderModule>
    {
        public Slot42Builder(SlotBootstrapper bootstrapper)
            : base(bootstrapper)
        {
        }

        protected override void AddComponentsInternal()
        {
            // The base call must come first. The removal can only affect what the base has already
            // registered, and the alternative free-spins background sound is then appended after
            // the default set, in the same chain as the removal.
            base.AddComponentsInternal();

            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .AddComponent<AlternativeFreeSpinsBgSoundComponent>();
        }
    }
}
