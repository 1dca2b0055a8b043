/*
 * One-shot step that drives a state machine into a given state a set number of times.
 * InternalStart subscribes to the state's completion and sends the state's id as an event. Each
 * completion runs StateEnded, which either enters the state again through ReturnToInitial or, once
 * the count reaches zero, unsubscribes and raises done. With loop set, the machine is also sent
 * back to its initial state after done.
 */
namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
    using System.Linq;
    using Evtero.Actions;
    using Evtero.Events;
    using Evtero.Fsm;

    internal class StateOnceExecute : BaseOnceExecute
    {
        private readonly bool _isLoop;
        protected readonly BaseState Machine;
        protected readonly AbstractState State;
        /// <summary>
        /// Remaining entries. A negative count is never decremented, so it never reaches zero and
        /// the state is entered again after every end.
        /// </summary>
        protected int _iteration;

        public StateOnceExecute(BaseState machine, AbstractState state, bool loop, bool isInitial, int iteration) : base(isInitial)
        {
            _isLoop = loop;
            Machine = machine;
            State = state;
            _iteration = iteration;
        }

        public override void Dispose()
        {
            this.Unsubscribe(State);
            _iteration = 0;

            // ReSharper disable once RedundantBaseQualifier
            base.Dispose();
        }

        protected override void InternalStart()
        {
            if (_iteration >= 0)
            {
                _iteration--;
            }

            Subscribe(State);
            StartCore();
        }

        protected virtual void StartCore()
        {
            // A state that is already active and finished counts as ended at once, without sending
            // an event.
            if (Machine.GetActiveStates().Contains(State) && 
                State.Status == StateStatus.Finished)
            {
                this.StateEnded();
                return;
            }

            Machine.SendEvent(new ParamEvent<string>(State.Id));
        }

        private void ReturnToInitial()
        {
            if (Machine is ExclusiveState exclusiveState)
            {
                // Only exclusive machines are reset to their initial state before the target is
                // entered again.
                Machine.SendEvent(new ParamEvent<string>(exclusiveState.InitialState.Id));
            }

            if (_iteration != 0)
            {
                if (_iteration >= 0)
                {
                    _iteration--;
                }

                Machine.SendEvent(new ParamEvent<string>(State.Id));
            }
        }

        protected void StateEnded()
        {
            // With a count of 2, the start leaves 1. The first end calls ReturnToInitial, which
            // lowers the count to 0 and enters the state again. The second end sees 0 and raises
            // done.
            if (_iteration == 0)
            {
                Unsubscribe(State);
                this.RaiseDoneEvent();
                if (_isLoop)
                {
                    ReturnToInitial();
                }
                return;
            }

            ReturnToInitial();
        }

        private void Subscribe(AbstractState state)
        {
            // Completion is the enter action's Done when the state has one, and otherwise the
            // state's Finished event. Unsubscribe must pick the same event, or the handler stays
            // attached.
            if (state.EnterAction != null)
            {
                state.EnterAction.Done += this.StateEnded;
            }
            else
            {
                state.Finished += this.StateEnded;
            }
        }

        private void Unsubscribe(AbstractState state)
        {
            if (state.EnterAction != null)
            {
                state.EnterAction.Done -= this.StateEnded;
            }
            else
            {
                state.Finished -= this.StateEnded;
            }
        }
    }
}
