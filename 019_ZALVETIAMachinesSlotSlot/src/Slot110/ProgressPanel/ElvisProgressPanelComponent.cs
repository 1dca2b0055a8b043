/*
 * Extends the shared progress panel component so the panel is locked while free spins run and its
 * animation is skipped when a Triggered event arrives. Slot state comes from Load, and its
 * free-spin events are wired in ProcessEnvironment, so Load must run first.
 */
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.Events.SkipEvents;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot110.ProgressPanel
{
    internal class ElvisProgressPanelComponent : ProgressPanelComponent, IListener<Triggered>
    {
        private SlotStateProvider _slotState;
        public ElvisProgressPanelComponent(IProgressPanel progressPanel, ISlotBonus progressBonus) : base(progressPanel, progressBonus)
        {
        }

        public override void Subscribe()
        {
            MachineEnvironment.EventAggregator.AddListener(this);
            base.Subscribe();
        }

        public override void Load(LoadContext context)
        {
            base.Load(context);
            _slotState = context.SlotState;
        }

        public override void ProcessEnvironment()
        {
            base.ProcessEnvironment();
            // Relies on _slotState already set by Load; if it is still null this throws.
            _slotState.StartFreeSpins += PanelLock;
            _slotState.StopFreeSpins += UnlockPanel;
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            MachineEnvironment.EventAggregator.RemoveListener(this);
            // Guards against Unsubscribe running before Load, when no free-spin handlers were
            // attached.
            if (_slotState != null)
            {
                _slotState.StartFreeSpins -= PanelLock;
                _slotState.StopFreeSpins -= UnlockPanel;
            }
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
        /// The empty override replaces the base behaviour on the init-to-idle transition with
        /// nothing.
        /// </summary>
        protected override void OnInitToIdle(Evtero.Events.Event @event) { }

        public void Handle(Triggered message)
        {
            _progressPanel.SkipAnimation();
        }
    }
}
