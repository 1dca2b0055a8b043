using System;
using System.Threading.Tasks;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Slot.SlotCommon.GameStateMachine;
using SpinResponse = ReelsEngine.BaseGame.ReelNetAPI.SpinResponse;
using CoreSpinResponse = ZALVETIA.Machines.Core.ReelNetAPI.SpinResponse;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The game state machine's component of a slot with several reel engines (a multi-engine environment): its spins
    /// are asked as a plain slot's, and each answer is split over the engines before the state machine takes it, as the
    /// multi-engine spin requestor splits it (an engine that plays it gets its part of the view and its lines; the
    /// animation engine, -1 for none, its part all the same), the state machine's last answer taken as the previous one.
    /// </summary>
    public class MultiEngineGameStateMachineComponent : NewGameStateMachineComponent
    {
        private readonly int _animEngineIndex;
        private ResponseSplitter _splitter;

        public MultiEngineGameStateMachineComponent(int animEngineIndex = -1)
        {
            _animEngineIndex = animEngineIndex;
        }

        /// <summary>A null answer is handed on as it is, nothing split.</summary>
        public override async Task<SpinResponse> DoRequest()
        {
            var response = await base.DoRequest();
            if (response != null)
                UpdateOnResponseReceived(response);
            return response;
        }

        /// <summary>The engines' parts of the answer (the machines' answers are the core's responses).</summary>
        protected virtual void UpdateOnResponseReceived(SpinResponse response)
        {
            // The engines stand once the multi-engine reel engine component made them: the splitter is made at the first answer.
            _splitter ??= new ResponseSplitter((MultiEngineMachineEnvironment)MachineEnvironment, _animEngineIndex,
                new PreviousResponseProvider(() => CurrentResponse));
            _splitter.Split((CoreSpinResponse)response);
        }

        /// <summary>The multi-engine spin requestor's split, over the environment's engines, their mapping and holder.</summary>
        private sealed class ResponseSplitter : MultiEngineDecoratorSpinRequestor
        {
            public ResponseSplitter(MultiEngineMachineEnvironment environment, int animEngineIndex,
                IResponseProvider<CoreSpinResponse> previous)
                : base(null, environment.MultiResponseHolder, environment.MultiSlotParams, environment.MultiReelEngines,
                    environment.MultiSlotParams, previous, animEngineIndex)
            {
            }

            public void Split(CoreSpinResponse response) => UpdateOnResponseReceived(response);
        }

        /// <summary>The answer the state machine holds while the next is split: the previous one.</summary>
        private sealed class PreviousResponseProvider : IResponseProvider<CoreSpinResponse>
        {
            private readonly Func<SpinResponse> _current;

            public PreviousResponseProvider(Func<SpinResponse> current)
            {
                _current = current;
            }

            public CoreSpinResponse Current => _current() as CoreSpinResponse;

            public CoreSpinResponse Previous => null;
        }
    }
}
