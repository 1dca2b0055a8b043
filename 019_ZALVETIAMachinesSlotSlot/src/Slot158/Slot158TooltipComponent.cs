/*
 * Fills the jackpot tooltip's twelve progress items from the latest progression message. Handle
 * stores the progress value, and each time the tooltip is shown UpdateProgressionSteps lights the
 * items below it and dims the rest. The base enable handler runs on entering Idle and after
 * entering EndOfFreeSpins, and the disable handler runs on entering MakeRequest.
 */
using ZALVETIA.Machines.Slot.Components.JackpotTooltip;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using System;

namespace ZALVETIA.Machines.Slot.Slot.Slot158
{
    internal class Slot158TooltipComponent : JackpotTooltipComponent, IListener<Slot158Events.ProgressionUpdate>
    {
        private int _currentMainProgress;
        private bool _isFirstRun = true;

        public Slot158TooltipComponent()
            : base("btn_jackpot")
        {

        }

        protected override bool ShowOnStartCondition =>
            GameStateMachine.Stop.CurrentResponse.FreeSpins.Count == 0;

        public override void Subscribe()
        {
            base.Subscribe();
            MachineEnvironment.EventAggregator.AddListener(this);
            GameStateMachine.Idle.Entering += EnableTooltip;
            GameStateMachine.EndOfFreeSpins.Entered += EnableTooltip;
            GameStateMachine.MakeRequest.Entering += DisableTooltip;
        }

        public override void Initialize()
        {
            base.Initialize();
            // The tooltip is made in the base Initialize, which runs after Subscribe.
            _tooltip.OnTooltipShowed += UpdateProgressionSteps;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.Idle.Entering -= EnableTooltip;
                GameStateMachine.EndOfFreeSpins.Entered -= EnableTooltip;
                GameStateMachine.MakeRequest.Entering -= DisableTooltip;
            }

            // Unsubscribed here; Initialize attaches it.
            _tooltip.OnTooltipShowed -= UpdateProgressionSteps;
            MachineEnvironment.EventAggregator.RemoveListener(this);
            base.Unsubscribe();
        }

        void UpdateProgressionSteps()
        {
            // The first showing plays "win" on lit items and later ones "blink". The flag is
            // cleared after the first pass and never set again.
            string stateName = _isFirstRun ? "win" : "blink";
            for (var i = 0; i < 12; i++)
            {
                SceneObject item = _scene.BfSearch<SceneObject>($"item_{i}");
                // Posting "default" first resets each item before its new state. With progress 5,
                // items 0–4 get the lit state and items 5–11 get "dimmed".
                item.PostStateMachineEvent("default");
                item.PostStateMachineEvent(i < _currentMainProgress ? stateName : "dimmed");
            }
            _isFirstRun = false;
        }

        /// <summary>
        /// Only stores the value; the items change on the next tooltip showing.
        /// </summary>
        public void Handle(Slot158Events.ProgressionUpdate message) => _currentMainProgress = message.CurrentProgress;
    }
}
