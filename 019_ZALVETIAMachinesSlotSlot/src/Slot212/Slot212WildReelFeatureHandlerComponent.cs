/*
 * Runs the wild reel respin feature, which adds no visuals of its own. Handling or restoring it
 * sends RespinEvents.Start and hooks the Feature state's Entering event. The next Feature entry
 * unhooks that handler, sends RespinEvents.End and finishes the feature with
 * LastResponse.WinAmount, with AddFeatureHandler and RemoveFeatureHandler around it. Only
 * ReSpinCount and ActiveGameZones are copied from a state response.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot212
{
    using System.Threading.Tasks;

    using ZALVETIA.Machines.Shared.Slot.ReelNetAPI;
    using ZALVETIA.Machines.Shared.Slot.SlotCommon.GameStateMachine;
    using ZALVETIA.Machines.Slot.Events;
    using ZALVETIA.Machines.Slot.SlotCommon;

    using global::Evtero;

    using ReelsEngine;
    using ReelsEngine.BaseGame;
    using ReelsEngine.BaseGame.GameStateMachine;
    using ReelsEngine.BaseGame.ReelNetAPI;
    using ReelsEngine.V2ToV3Migration;

    using Slots.Common.Utils.Machines;

    using SpinResponse = ReelsEngine.BaseGame.ReelNetAPI.SpinResponse;
    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.Components.BoardGame;
    using RespinEvents = ZALVETIA.Machines.Slot.Events.RespinEvents;
    using ReelsEngine.BaseGame.GameStateMachine.States;

    internal class Slot212WildReelFeatureHandlerComponent : StateRequiredDanceBoardFeatureHandlerComponent
    {
        private FeatureRespinStateMachine<SpinResponse> _stateMachine;
        public Slot212WildReelFeatureHandlerComponent(
            IStateRequestHelper stateRequestHelper,
            params int[] featureIds)
            : base(stateRequestHelper, featureIds)
        {
        }

        protected override GameStateMachine<SpinResponse> GetStateMachineInternal()
        {
            // The assignment caches the state machine so the Feature hook can be attached and
            // detached later.
            return this._stateMachine = this.MachineEnvironment.GetGameStateMachine<FeatureRespinStateMachine<SpinResponse>>();
        }

        public override void Unsubscribe()
        {
            // Removing a handler that is not attached is harmless for a C# event, so this holds
            // whether or not OnFeature already ran.
            this._stateMachine.Feature.Entering -= this.OnFeature;

            base.Unsubscribe();
        }

        protected override void ApplyStateResponse(SpinResponse stateResponse)
        {
            this.LastResponse.ReSpinCount = stateResponse.ReSpinCount;
            this.LastResponse.ActiveGameZones = stateResponse.ActiveGameZones;
        }

        /// <summary>
        /// Completes synchronously: the handler is released before Start is sent, and the feature
        /// then waits for the next Feature state entry.
        /// </summary>
        protected override Task HandleFeatureAsync(SpinResponse response)
        {
            this.RemoveFeatureHandler();
            this.MachineEnvironment.EventAggregator.SendMessage<RespinEvents.Start>();
            this._stateMachine.Feature.Entering += this.OnFeature;

            return Task.CompletedTask;
        }

        /// <summary>
        /// Restores the same hook as HandleFeatureAsync but makes no RemoveFeatureHandler call.
        /// </summary>
        protected override void RestoreFeature()
        {
            this.MachineEnvironment.EventAggregator.SendMessage<RespinEvents.Start>();
            this._stateMachine.Feature.Entering += this.OnFeature;
        }

        private async void OnFeature()
        {
            this.AddFeatureHandler();

            // Detaching first makes this a one-shot handler, so a later Feature entry does not
            // finish the feature a second time.
            this._stateMachine.Feature.Entering -= this.OnFeature;

            this.MachineEnvironment.EventAggregator.SendMessage<RespinEvents.End>();

            await this.FinishFeatureAsync(this.LastResponse.WinAmount);

            this.RemoveFeatureHandler();
        }
    }
}
