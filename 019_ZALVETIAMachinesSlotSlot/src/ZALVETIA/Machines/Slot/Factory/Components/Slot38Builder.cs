/*
 * Configures slot 38 on the dynamic state-machine builder by adjusting the base component set
 * rather than adding a long list.
 */
using ZALVETIA.Machines.Shared.Common.FullScreenSpinner;
using ZALVETIA.Machines.Shared.Common.Session.Settings.FreeSpinTransition;
using ZALVETIA.Machines.Shared.Environment.Factory;
using ZALVETIA.Machines.Shared.Layout.ServerMessageConfigurator.Maas;
using ZALVETIA.Machines.Shared.Popups.ExtraWin.Components;
using ZALVETIA.Machines.Shared.Slot.Factory;
using ZALVETIA.Machines.Shared.Slot.Factory.Components;
using ZALVETIA.Machines.Shared.Slot.SoundsStateHandlers.ReelsAnticipationSound;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot38;

namespace ZALVETIA.Machines.Slot.Factory.Components
{
    public class Slot38Builder : DynamicGameStateMachineIocBuilder<
        BootstrapperModules.Slot38BuilderModule>
    {
        public Slot38Builder(SlotBootstrapper bootstrapper) : base(bootstrapper)
        {
        }
        
        protected override void AddComponentsInternal()
        {
            // This must run first, because the replace, move and insert below all refer to
            // components already in the set.
            base.AddComponentsInternal();
            
            Bootstrapper
                .ReplaceComponent<CommonWildActivatorComponent, SimpleWildActivatorComponent>();

            // Only the relative order changes here; no component is added or removed.
            Bootstrapper.MoveBefore<FooterComponent, FooterSoundComponent>();

            // The indicator correction component is anchored after
            // StateMachineFreeDoubleXpComponent, which must already be present.
            Bootstrapper.InsertAfter<
                Slot.Slot38.Slot38IndicatorCorrectionComponent, 
                StateMachineFreeDoubleXpComponent>();
        }
    }
}
