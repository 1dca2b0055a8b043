/*
 * Adds two components: one connects the slot footer to the free-spin text objects in the scene,
 * the other switches a panel between its free-spin and default states. The footer component keeps
 * the CheeseBurgerFooter returned by the base factory, so that Initialize can hand it the objects
 * named fs_number and fs_win. The panel component listens to the slot state's StartFreeSpins and
 * StopFreeSpins events and posts the matching state-machine event to the panel.
 */
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Scene.V2;
using Evtero.Ext;
using Slots.Common.SlotUi.Footer;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot107
{
    class CheeseBurgerFooterComponent : FooterWithGameStateMachine<CheeseBurgerFooter>
    {
        private CheeseBurgerFooter _cheeseBurgerFooter;

        protected override SpinStopFooter CreateFooter(LoadContext context, ISlotFooter footerScene)
        {
            // The base factory must return a CheeseBurgerFooter or the cast throws. This is the
            // only place _cheeseBurgerFooter is set, so it must have run before Initialize calls
            // SetFreeSpinsText.
            return _cheeseBurgerFooter = ((CheeseBurgerFooter)base.CreateFooter(context, footerScene));
        }

        public override void Initialize()
        {
            base.Initialize();

            // Both text objects are looked up by name in the slot scene after base initialization.
            var fsNumber = MachineEnvironment.SlotScene.BfSearch<BitmapTextSceneObject>("fs_number");
            var fsWin = MachineEnvironment.SlotScene.BfSearch<BitmapTextSceneObject>("fs_win");

            _cheeseBurgerFooter.SetFreeSpinsText(fsNumber, fsWin);
        }
    }

    class CheeseBurgerFreeSpinsPanelComponent : SlotComponent
    {
        private SceneObject _panel;

        public override void Initialize()
        {
            // The panel is found once at initialization and reused by both event handlers.
            _panel = MachineEnvironment.SlotScene.BfSearch<SceneObject>("panel");
        }

        public override void Subscribe()
        {
            // Subscribe and Unsubscribe attach and detach the same two handlers, so they should be
            // called in pairs.
            MachineEnvironment.SlotState.StartFreeSpins += OnStartFreeSpins;
            MachineEnvironment.SlotState.StopFreeSpins += OnStopFreeSpins;
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.SlotState.StartFreeSpins -= OnStartFreeSpins;
            MachineEnvironment.SlotState.StopFreeSpins -= OnStopFreeSpins;
        }

        private void OnStopFreeSpins(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse spinResponse)
        {
            // When free spins end, the panel returns to its "default" state; when they start, it
            // receives "freespin".
            _panel.PostStateMachineEvent("default");
        }

        private void OnStartFreeSpins(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse spinResponse)
        {
            _panel.PostStateMachineEvent("freespin");
        }
    }
}
