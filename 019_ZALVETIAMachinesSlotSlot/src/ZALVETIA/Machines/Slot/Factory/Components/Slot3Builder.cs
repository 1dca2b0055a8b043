/*
 * Sets up the component list for a slot state machine built on the dynamic game-state IoC builder.
 * The builder is handed a SlotBootstrapper and lets the base class register its components first.
 * It then edits that list: one shared component is dropped and two free-spins background
 * components are appended, so all other behaviour comes from the base.
 */
using Autofac;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Shared.OutOfcoins;
using ZALVETIA.Machines.Shared.Popups.Paytable;
using ZALVETIA.Machines.Shared.Popups.StartSlot;
using ZALVETIA.Machines.Shared.Popups.TournamentLeaderboardWidget;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Components;
using ZALVETIA.Machines.Shared.Slot.Components.CustomFreeSpinsIndicator;
using ZALVETIA.Machines.Shared.Slot.Components.InfoTooltip;
using ZALVETIA.Machines.Shared.Slot.Components.StarsCollectAnimation;
using ZALVETIA.Machines.Shared.Slot.EventSenders;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotEventSenders;
using ZALVETIA.Machines.Slot.BootstrapperModules;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.AnticipationReel;
using ZALVETIA.Machines.Slot.Components.FreeSpinsCollectComponent;
using ZALVETIA.Machines.Slot.Components.IncreasingSpin;
using ZALVETIA.Machines.Slot.Components.Landed;
using ZALVETIA.Machines.Slot.Components.TournamentWinBox;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SceneConfigurations;
using ZALVETIA.Machines.Slot.Slot.Slot3;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Core;
using Evtero.Tools.XLog;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    /// <summary>
    /// The type argument Slot3BuilderModule selects the module the base builder works with; this
    /// class keeps no state of its own.
    /// </summary>
    public class Slot3Builder : DynamicGameStateMachineIocBuilder<Slot3BuilderModule>
    {
        /// <summary>
        /// The bootstrapper, despite the parameter name, is only forwarded to the base; the
        /// Bootstrapper used below is read from the base class.
        /// </summary>
        public Slot3Builder(SlotBootstrapper componentCollection) : base(componentCollection)
        {
        }

        protected override void AddComponentsInternal()
        {
            // Runs first so that the removal below is applied to the list the base has already
            // filled.
            base.AddComponentsInternal();

            // Removal comes before the two additions, and each call's result carries the chain on,
            // so the sequence reads in registration order.
            Bootstrapper
                .RemoveComponent<CommonWildActivatorComponent>()
                .AddComponent<AlternativeFreeSpinsBgSoundComponent>()
                .AddComponent<Slot3AdditionalFreeSpinBgComponent>();
        }
    }
}
