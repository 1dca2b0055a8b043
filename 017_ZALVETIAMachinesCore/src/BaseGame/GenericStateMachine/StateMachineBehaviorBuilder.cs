/*
 * Gives a behavior the operations it uses to shape the shared state machine. It can add, find or
 * replace states in the state holder, and each of these returns a state builder for entry and exit
 * callbacks. It can also start a transitions builder from a named source state. AddState parents
 * the state to the ExclusiveState passed in, and every state builder returned receives that same
 * machine.
 */
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.Events;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine.States;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero.Events;
using Evtero.Fsm;

namespace ZALVETIA.Machines.Core.BaseGame.GenericStateMachine
{
    public class StateMachineBehaviorBuilder<TResponse> : IStateMachineBehaviorBuilder where TResponse : SpinResponse
    {
        protected readonly IStateMachineStateHolder _stateHolder;
        protected readonly IStateMachineTransitionHolder _stateMachineTransitionHolder;

        private readonly ResponseHolder<TResponse> _responseHolder;
        protected readonly ExclusiveState _stm;


        public StateMachineBehaviorBuilder(
            IStateMachineStateHolder stateHolder,
            IStateMachineTransitionHolder stateMachineTransitionHolder,
            ResponseHolder<TResponse> responseHolder,
            ExclusiveState stm)
        {
            _stm = stm;
            _stateHolder = stateHolder;
            _responseHolder = responseHolder;
            _stateMachineTransitionHolder = stateMachineTransitionHolder;
        }

        public IStateMachineStateBuilder AddResponseState(string id)
        {
            var state = new ResponseState<TResponse>(_stm, id, _responseHolder);
            // The holder throws if a state with this id is already registered.
            _stateHolder.AddState(state);
            return new StateMachineStateBuilder(_stm, state);
        }

        public IStateMachineStateBuilder AddState(BaseState state)
        {            
            state.ParentState = _stm;
            _stateHolder.AddState(state);
            return new StateMachineStateBuilder(_stm, state);
        }

        public IStateMachineStateBuilder OnState(string stateId)
        {
            var state = _stateHolder.GetState(stateId);
            return new StateMachineStateBuilder(_stm, state);
        }

        public IStateMachineStateBuilder ReplaceState(BaseState newState)
        {
            // Removing an absent id does nothing, so ReplaceState also works as a plain add. The
            // new state takes the old one's place under the same id.
            _stateHolder.RemoveState(newState.Id);
            AddState(newState);
            return new StateMachineStateBuilder(_stm, newState);
        }

        /// <summary>
        /// The source state is looked up now, so it must be registered before transitions from it
        /// are declared.
        /// </summary>
        public IStateMachineTransitionsBuilder From(string name) =>
            new StateMachineTransitionsBuilder(_stateHolder.GetState(name), _stateMachineTransitionHolder, _stateHolder);
    }
}
