/*
 * Runs silent respins for this slot by requesting a new spin from the server whenever the state
 * machine takes one of its transitions into SilentRespin. Load creates the respin requestor,
 * Initialize gives it the bet manager and response wrapper, and Subscribe hooks the Triggered
 * events of the three transitions, so they must run in that order. Each response is posted back to
 * the state machine, where its transitions decide the next state.
 */
using System;
using Evtero;
using Evtero.Events;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot112.ProgressPanel;

namespace ZALVETIA.Machines.Slot.Slot.Slot112 {
    internal class Slot112SilentRespinComponent : SlotComponent {

        private readonly Slot112ProgressBonus _progressBonus;
        private Slot112RespinRequestor _respinRequestor;

        /// <summary>
        /// Set as a side effect of GetStateMachineInternal. Subscribe and DoRequest dereference it,
        /// while Unsubscribe checks it for null first.
        /// </summary>
        private Slot112GameStateMachine<SpinResponse> _stateMachine;

        public Slot112SilentRespinComponent(Slot112ProgressBonus progressBonus) {
            _progressBonus = progressBonus;
        }

        protected override ReelsEngine.BaseGame.GameStateMachine.GameStateMachine<SpinResponse> GetStateMachineInternal() {
            return _stateMachine = MachineEnvironment.GetGameStateMachine<Slot112GameStateMachine<SpinResponse>>();
        }

        public override void Load(LoadContext context) {
            base.Load(context);
            _respinRequestor = new Slot112RespinRequestor(context.PluginFeatures, context.RequestFacade, context.GameService, context.GameInfo, context.GameEnvironment.ResponseConverter, context.CancellationTokenSource);
        }

        public override void Initialize() {
            base.Initialize();
            _respinRequestor.Initialize(MachineEnvironment.BetManager, MachineEnvironment.ResponseWrapper);
        }

        public override void Subscribe() {
            base.Subscribe();
            _stateMachine.StopToSilentRespin.Triggered += OnStopToSilentRespinTriggered;
            _stateMachine.InitToSilentRespin.Triggered += InitToSilentRespinTriggered;
            _stateMachine.ScatterToSilentRespin.Triggered += OnScatterToSilentRespinTriggered;
        }

        public override void Unsubscribe() {
            if (_stateMachine != null) {
                _stateMachine.StopToSilentRespin.Triggered -= OnStopToSilentRespinTriggered;
                _stateMachine.InitToSilentRespin.Triggered -= InitToSilentRespinTriggered;
                _stateMachine.ScatterToSilentRespin.Triggered -= OnScatterToSilentRespinTriggered;
            }
            base.Unsubscribe();
        }

        private void OnScatterToSilentRespinTriggered(Evtero.Events.Event obj) {
            DoRequest(obj);
        }

        private void InitToSilentRespinTriggered(Evtero.Events.Event obj) {
            DoRequest(obj);
        }

        private void OnStopToSilentRespinTriggered(Evtero.Events.Event obj) {
            DoRequest(obj);
        }
 
        /// <summary>
        /// Skips the request while the progress bonus is cancelled, or when the trigger is not a
        /// spin-response event. Otherwise it awaits DoRespinRequest and posts the result as a new
        /// ResponseEvent; the result is null if the request was cancelled.
        /// </summary>
        private async void DoRequest(Evtero.Events.Event obj) {
            if (_progressBonus.IsCancelled) {
                return;
            }
            if(!(obj is ResponseEvent<SpinResponse>)) {
                return;
            }
            var response = await _respinRequestor.DoRespinRequest();
            _stateMachine.PostResponseEvent(response);
        }

    }

}
