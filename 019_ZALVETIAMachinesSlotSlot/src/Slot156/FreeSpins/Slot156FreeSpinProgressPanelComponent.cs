/*
 * Ties the free-spin progress panel to the Slot156 state machine. Free-spin start unlocks the
 * panel and redraws it from the stored progressive state, and base-game start locks it. A
 * long-free-spin request plays the dynamite fall before the machine resumes. When the step into a
 * request finishes with one free spin left, the last-spin tooltip is shown.
 * GetStateMachineInternal must run before Subscribe, which dereferences the field it sets.
 */
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Shared;
using Evtero.Events;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot156.FreeSpins
{
    internal class Slot156FreeSpinProgressPanelComponent :
        Slot156ProgressPanelComponent<Slot156FreeSpinProgressPanel>
    {
        private Slot156GameStateMachine<SpinResponse> _stateMachine;

        private SceneObject _lastFreeSpinTooltip;
        
        protected override string ProgressPanelSceneName
        {
            get { return "slot/pb_fs.object"; }
        }

        public Slot156FreeSpinProgressPanelComponent(Slot156FreeSpinProgressPanel progressPanel, ISlotBonus progressBonus) : base(progressPanel, progressBonus)
        {
        }

        protected override GameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            // Caches the typed machine for Subscribe. Unsubscribe checks it for null because the
            // field stays unset if this never ran.
            return _stateMachine = MachineEnvironment.GetGameStateMachine<Slot156GameStateMachine<SpinResponse>>();
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _stateMachine.MakeRequestToLongFreeSpin.Triggered += OnMakeRequestToLongFreeSpinTriggered;
            _stateMachine.FreeSpinToMakeRequest.Finished += OnFreeSpinToMakeRequestFinished;
        }

        public override void Initialize()
        {
            base.Initialize();
            _lastFreeSpinTooltip = MachineEnvironment.GameScene.FindById<SceneObject>("last_fs_tooltip");
        }

        private void OnFreeSpinToMakeRequestFinished()
        {
            // The tooltip lookup in Initialize must have succeeded before this event fires.
            if (SpinResult.freeSpins == 1)
            {
                _lastFreeSpinTooltip.PostStateMachineEvent("show");
            }
        }

        /// <summary>
        /// The footer is set to busy-stop while the dynamites fall. The game state machine resumes
        /// only after the task for the whole sequence completes.
        /// </summary>
        private async void OnMakeRequestToLongFreeSpinTriggered(Event obj)
        {
            MachineEnvironment.Footer.ToBusyStop();
            await _progressPanel.FallDynamites();
            GameStateMachine.Resume();
        }

        /// <summary>
        /// Both mode handlers ignore their argument, so OnSlotStarted may pass null to them.
        /// </summary>
        protected override void OnBaseGameStarted(SpinResponse spinResponse)
        {
            _progressPanel.SetLock(true);
        }

        protected override void OnFreeSpinsStarted(SpinResponse spinResponse)
        {
            _progressPanel.SetLock(false);
            _progressPanel.InitProgress(ProgressiveState.currentProgress, ProgressiveState.progressiveSize, ProgressiveState.coinsPrizePool);
        }

        public override void Unsubscribe()
        {
            if (_stateMachine != null)
            {
                _stateMachine.MakeRequestToLongFreeSpin.Triggered -= OnMakeRequestToLongFreeSpinTriggered;
                _stateMachine.FreeSpinToMakeRequest.Finished -= OnFreeSpinToMakeRequestFinished;
            }
            base.Unsubscribe();
        }
    }
}
