/*
 * Links the progress panel to free-spin and dance-board events. Initialize looks up the free-spin
 * counter text and the "ProgressUpdate" condition. These fields must be set before any handler or
 * Run uses them. Subscribe registers the component with the event aggregator and Unsubscribe
 * removes it. Free-spin start resets and unlocks the panel, end locks it, recovery unlocks it and
 * each count update writes the number into the counter text. Run and the feature-triggered reset
 * only act while the condition holds.
 */
using Evtero.Scene.V3;
using ZALVETIA.Machines.Shared.Slot.Common;
using ZALVETIA.Machines.Slot.Components.BoardGame;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using static ReelsEngine.EventArgs.FreeSpins;
using Evtero.Events;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot212.Progressive
{
    class Slot212ProgressPanelComponent :
        ProgressPanelComponent<Slot212ProgressPanel>,
        IListener<Start>,
        IListener<Recovery>,
        IListener<End>,
        IListener<UpdateCount>,
        IListener<DanceBoardEvents.FeatureTriggered>
    {
        private AbstractTextRendererNode _fsText;
        private ICondition _updateCondition;

        public Slot212ProgressPanelComponent(Slot212ProgressPanel progressPanel)
    : base(progressPanel, new NullSlotBonus())
        {
        }

        public override void Initialize()
        {
            base.Initialize();

            _fsText = MachineEnvironment.SlotScene.FindById<AbstractTextRendererNode>("fs_counter_text");
            _updateCondition = MachineEnvironment.ConditionProvider.GetCondition<ICondition>("ProgressUpdate");
        }

        public override void Subscribe()
        {
            base.Subscribe();

            MachineEnvironment.EventAggregator.AddListener(this);
        }

        public override void Unsubscribe()
        {
            MachineEnvironment.EventAggregator.RemoveListener(this);
            base.Unsubscribe();
        }

        public override void Run(Awaiter<bool> awaiter)
        {
            if (_updateCondition.IsSatisfied())
            {
                base.Run(awaiter);
            }
        }

        public async void Handle(Start message)
        {
            // Start and End wait for the message's awaiter first, so the panel changes only after
            // that awaiter completes.
            await message.Awaiter;
            _progressPanel.Reset(ProgressiveState.progressiveSize);
            _progressPanel.SetLock(false);
        }

        public async void Handle(End message)
        {
            await message.Awaiter;
            _progressPanel.SetLock(true);
        }

        public void Handle(Recovery message)
        {
            _progressPanel.SetLock(false);
        }

        public void Handle(UpdateCount message)
        {
            // The counter text is written on every update, whether or not the condition holds.
            _fsText.TextRenderer.Text = message.CurrentFreeSpins.ToString();
        }

        public async void Handle(DanceBoardEvents.FeatureTriggered message)
        {
            // The message itself is awaited before ProgressiveState is read, so the reset uses the
            // state as it stands after the trigger completes.
            await message;
            var state = ProgressiveState;

            if (_updateCondition.IsSatisfied())
            {
                _progressPanel.Reset(state.currentProgress, state.progressiveSize);
            }
        }

        /// <summary>
        /// Left empty, so this component does nothing on the init-to-idle event or for bonus
        /// results.
        /// </summary>
        protected override void OnInitToIdle(Event e)
        {
        }

        protected override void ProcessBonusResult(SlotBonusResult result)
        {
        }
    }
}
