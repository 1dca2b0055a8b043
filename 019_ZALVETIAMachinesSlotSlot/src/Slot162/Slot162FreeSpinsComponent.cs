/*
 * Drives the foam overlay and the ways indicator through reel-format states during free spins.
 * Starting free spins sets state 3, and ending them sets -1, which gives foam "default" and
 * indicator "ways_3". After each free-spin request, a count that is a nonzero multiple of 3 moves
 * the state to count/3 − 1. When free spins are recovered at startup, the foam steps are replayed
 * down to the current state, and the first post-request change after recovery is skipped.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot162
{
    using System.Collections.Generic;
    using ZALVETIA.Machines.Slot.Slot.Slot125.FreeSpins;
    using ZALVETIA.Machines.Slot.Slot.Slot137.Jackpot;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Events;
    using Evtero.Ext;
    using Evtero.Scene.V2;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using ReelsEngine.V2ToV3Migration;
    using Slots.Common.Utils;
    using Vector2 = Evtero.Vector2D;

    internal class Slot162FreeSpinsComponent : Slot125FreeSpinsComponent
    {
        /// <summary>
        /// This is the number of free spins per format step, used both in ChangeReelsFormat and in
        /// the recovery calculation.
        /// </summary>
        private const int SlotFormatChangingPeriod = 3;
        private const int MaxSlotFormatStateId = 3;
        private const string FoamStateTemplate = "closed_{0}";
        private const string WaysIndicatorStateTemplate = "ways_{0}";

        private ActionLauncher _actionLauncher;
        private SceneObject _foam;
        /// <summary>
        /// Set by the recovery handler and cleared by the first FreeSpinToMakeRequest finish that
        /// follows, so that one format change is skipped after a recovery.
        /// </summary>
        private bool _isFreeSpinsRecovered;
        private SceneObject _waysIndicator;

        public override void Initialize()
        {
            base.Initialize();

            _actionLauncher = new ActionLauncher(MachineEnvironment.Game.FramePulse, MachineEnvironment.CancellationTokenSource);
            _foam = MachineEnvironment.SlotScene.FindById<SceneObject>("foam");
            // The subscriptions below are removed in Unsubscribe, and the recovery one also
            // removes itself after its first trigger.
            SetWaysIndicatorPosition();

            GameStateMachine.InitToFreeSpinRecovery.Triggered += OnInitToFreeSpinRecoveryTriggered;
            GameStateMachine.FreeSpinToMakeRequest.Finished += FreeSpinToMakeRequestFinished;
        }

        private void SetWaysIndicatorPosition()
        {
            _waysIndicator = MachineEnvironment.SlotScene.FindById<SceneObject>("ways_indicator");
            var indicatorPosition = _waysIndicator.CalculateTransformModel().WorldTransform.Position;
            // Combines the gap between the indicator's local and world Y with the top panel
            // height, then divides by the grandparent's horizontal scale to express the result in
            // local units.
            var heightDelta = _waysIndicator.TransformModel.Position.Y - indicatorPosition.Y + MachineEnvironment.TopPanelSize.Height;
            heightDelta /= _waysIndicator.Parent.Parent.TransformModel.ScaleX;
            _waysIndicator.TransformModel.Position = new Vector2(_waysIndicator.TransformModel.Position.X, heightDelta);
        }

        private void FreeSpinToMakeRequestFinished()
        {
            if (!_isFreeSpinsRecovered)
            {
                ChangeReelsFormat();
            }
            else
            {
                _isFreeSpinsRecovered = false;
            }
        }

        private async void OnInitToFreeSpinRecoveryTriggered(Event obj)
        {
            _isFreeSpinsRecovered = true;

            GameStateMachine.InitToFreeSpinRecovery.Triggered -= OnInitToFreeSpinRecoveryTriggered;

            // For example, 7 free spins gives 7/3 = 2, while 6 gives 2 and is then lowered to 1,
            // the same state ChangeReelsFormat sets at count 6.
            var currentStateId = SpinResult.freeSpins / SlotFormatChangingPeriod;

            if (SpinResult.freeSpins % SlotFormatChangingPeriod == 0)
            {
                --currentStateId;
            }

            var actionList = new List<AbstractIntervalAction>();

            // Posts closed_3 first and then each lower state, waiting for each one, so the foam
            // animates down to the current state. With 7 spins the sequence is closed_3 then
            // closed_2. With 0 spins the state is −1 and the last step is "default".
            for (var i = MaxSlotFormatStateId; i >= currentStateId; --i)
            {
                actionList.Add(_foam.PostStateMachineEventAndWait(GetFoamStateName(i)));
            }

            // The indicator is switched only after every foam step has finished.
            actionList.Add(new FuncIntervalAction(() => _waysIndicator.PostStateMachineEvent(GetWaysIndicatorStateId(currentStateId)), true));
            await _actionLauncher.StartActionsAsync(actionList);
        }

        protected override void OnFreeSpinsStart(SpinResponse current)
        {
            base.OnFreeSpinsStart(current);
            ChangeReelFormat(MaxSlotFormatStateId);
        }

        protected override void OnFreeSpinsEnd(SpinResponse current)
        {
            base.OnFreeSpinsEnd(current);
            ChangeReelFormat(-1);
        }

        private void ChangeReelFormat(int stateId)
        {
            _foam.PostStateMachineEvent(GetFoamStateName(stateId));
            _waysIndicator.PostStateMachineEvent(GetWaysIndicatorStateId(stateId));
        }

        private void ChangeReelsFormat()
        {
            var spins = SpinResult.freeSpins;

            // Counts that are not a multiple of 3, and a count of 0, leave the format unchanged.
            // For example, 9 gives state 2 and 3 gives state 0.
            if (spins % SlotFormatChangingPeriod != 0 || spins == 0)
            {
                return;
            }

            var stateId = (spins / SlotFormatChangingPeriod) - 1;

            ChangeReelFormat(stateId);
        }

        private string GetFoamStateName(int stateId)
        {
            // State −1 selects the "default" foam animation, and any other state selects
            // "closed_N".
            return stateId == -1 ? "default" : string.Format(FoamStateTemplate, stateId);
        }

        private string GetWaysIndicatorStateId(int stateId)
        {
            // State −1 maps to the indicator state for MaxSlotFormatStateId, so the ending state
            // and the starting state both show "ways_3".
            return string.Format(WaysIndicatorStateTemplate, stateId == -1 ? MaxSlotFormatStateId : stateId);
        }

        public override void Unsubscribe()
        {
            GameStateMachine.InitToFreeSpinRecovery.Triggered -= OnInitToFreeSpinRecoveryTriggered;
            GameStateMachine.FreeSpinToMakeRequest.Finished -= FreeSpinToMakeRequestFinished;
            base.Unsubscribe();
        }
    }
}
