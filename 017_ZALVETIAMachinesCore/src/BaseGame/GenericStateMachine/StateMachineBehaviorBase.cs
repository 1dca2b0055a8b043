/*
 * Common base for behaviors. Apply creates a builder bound to the shared holders, the response
 * holder and the state machine. It then lets the subclass configure states before transitions, so
 * transitions can refer to states the same behavior has just added. Subclasses declare their own
 * type and the types that must be applied before them.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine
{
    public abstract class StateMachineBehaviorBase<TResponse> : IStateMachineBehavior
        where TResponse : SpinResponse
    {
        protected readonly ResponseHolder<TResponse> ResponseHolder;


        public abstract StateMachineBehavior BehaviorType { get; }

        protected abstract IEnumerable<StateMachineBehavior> GetRequiredBehavior();
        protected abstract void ConfigureStates(IStateMachineBehaviorBuilder builder, ExclusiveState stm);
        protected abstract void ConfigureTransitions(IStateMachineBehaviorBuilder builder);

        /// <summary>
        /// Calls GetRequiredBehavior on every read, so each enumeration runs the iterator anew.
        /// </summary>
        public IEnumerable<StateMachineBehavior> RequiredBehavior => GetRequiredBehavior();

        protected StateMachineBehaviorBase(ResponseHolder<TResponse> responseHolder)
        {
            ResponseHolder = responseHolder;
        }

        public void Apply(
            ExclusiveState stm,
            IStateMachineStateHolder stateHolder,
            IStateMachineTransitionHolder transitionHolder)
        {
            var builder = new StateMachineBehaviorBuilder<TResponse>(stateHolder, transitionHolder, ResponseHolder, stm);
            ConfigureStates(builder, stm);
            ConfigureTransitions(builder);
        }

        protected void SendResponseEvent(ExclusiveState stm)
        {
            // CurrentResponse is read when the event is sent, not when the handler was subscribed.
            stm.SendEvent(new ResponseEvent<TResponse>(ResponseHolder.CurrentResponse));
        }

        protected void SendSpinEvent(ExclusiveState stm)
        {
            stm.SendEvent(new SpinEvent());
        }
    }
}
