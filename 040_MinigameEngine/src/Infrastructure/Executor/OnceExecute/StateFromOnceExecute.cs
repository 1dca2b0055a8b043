namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
    using Evtero.Fsm;

    /// <summary>
    /// Runs the target state only when the given source state is currently active; otherwise it
    /// goes straight to the end-of-state handling.
    /// </summary>
    internal class StateFromOnceExecute : StateOnceExecute
    {
        private readonly AbstractState _fromState;

        public StateFromOnceExecute(BaseState machine, AbstractState state, AbstractState fromState, bool loop, bool isInitial, int iteration) : base(machine, state, loop, isInitial, iteration)
        {
            _fromState = fromState;
        }

        protected override void StartCore()
        {
            var found = false;
            foreach (var state in Machine.GetActiveStates())
            {
                if (_fromState.Equals(state))
                {
                    found = true;
                    break;
                }
            }

            if (found)
            {
                base.StartCore();
                return;
            }

            // The source state is not active, so the target is skipped: no iterations are left and
            // the step ends with its done event.
            _iteration = 0;
            this.StateEnded();
        }
    }
}
