using System;
using Evtero.Actions.Interval;
using Evtero.Fsm;
using ReelsEngine.BaseGame.GameStateMachine;
using ReelsEngine.BaseGame.GameStateMachine.Events;
using ReelsEngine.BaseGame.GameStateMachine.Transitions.Infra;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.BaseGame.SlotBehavior.Actions;

namespace ZALVETIA.Machines.Shared.Slot.GameStateMachine
{
    /// <summary>
    /// A stopped spin brings features: the game goes to the Feature state, plays what the feature handlers
    /// set (built when the transition runs), then hands the answer on to the usual stop routes.
    /// </summary>
    public class StopToFeature<TResponse> : RepostResponseTransition<TResponse> where TResponse : SpinResponse
    {
        public StopToFeature(AbstractState targetState, ResponseHolder<TResponse> responseHolder)
            : base(targetState, responseHolder)
        {
        }

        public void SetLazyAnimation(Func<AbstractIntervalAction> factory)
        {
            Action = new LazyAction(factory);
        }

        protected override bool ResponseEventTest(ResponseEvent<TResponse> re)
        {
            return re.Response.Features != null && re.Response.Features.Count > 0;
        }
    }
}
