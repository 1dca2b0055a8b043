/*
 * Locks the progress panel while free spins run, unlocks it when they stop, and skips the panel
 * animation whenever a Triggered message arrives. Subscribe registers for Triggered messages, and
 * Load stores the slot state. Load must run before ProcessEnvironment, because the free-spin
 * handlers attach to that stored state. Unsubscribe detaches both.
 */
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Events.SkipEvents;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;
using ZALVETIA.Machines.Slot.Common.Infra;
using XLog;

namespace ZALVETIA.Machines.Slot.Slot.Slot117
{
    internal class Slot117ProgressPanelComponent : ProgressPanelComponent, IListener<Triggered>
    {
        private SlotStateProvider _slotState;

        public Slot117ProgressPanelComponent(IProgressPanel progressPanel, ISlotBonus progressBonus) : base(progressPanel, progressBonus)
        {
        }

        public override void Subscribe()
        {
            base.Subscribe();
            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _slotState = context.SlotState;
        }

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            // Both handlers ignore the spin response they receive and only switch the lock flag.
            _slotState.StartFreeSpins += PanelLock;
            _slotState.StopFreeSpins += UnlockPanel;
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
            // This check lets Unsubscribe run even if Load never stored a slot state.
            if (_slotState != null)
            {
                _slotState.StartFreeSpins -= PanelLock;
                _slotState.StopFreeSpins -= UnlockPanel;
            }
            base.Unsubscribe();
        }

        private void UnlockPanel(SpinResponse spinResponse)
        {
            _progressPanel.SetLock(false);
        }

        private void PanelLock(SpinResponse spinResponse)
        {
            _progressPanel.SetLock(true);
        }

        /// <summary>
        /// Every Triggered message skips the animation, whatever it contains.
        /// </summary>
        public void Handle(Triggered message)
        {
            _progressPanel.SkipAnimation();
        }
    }
}
