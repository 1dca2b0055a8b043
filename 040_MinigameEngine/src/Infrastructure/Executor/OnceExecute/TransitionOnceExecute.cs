/*
 * One-shot step that fires a named transition on a state machine and finishes when the machine
 * posts an event carrying that name. InternalStart subscribes to EventPosted before sending the
 * event, so a post raised during SendEvent is still seen.
 */
namespace MinigameEngine.Infrastructure.Executor.OnceExecute
{
    using Evtero.Events;
    using Evtero.Fsm;

    internal class TransitionOnceExecute : BaseOnceExecute
    {
        protected readonly BaseState Machine;
        protected readonly string Transition;

        public TransitionOnceExecute(BaseState machine, string transition, bool isInitial) : base(isInitial)
        {
            Machine = machine;
            Transition = transition;
        }

        public override void Dispose()
        {
            // Detaches the handler if the step is disposed before the transition is seen.
            Unsubscribe();

            // ReSharper disable once RedundantBaseQualifier
            base.Dispose();
        }

        protected override void InternalStart()
        {
            Subscribe();
            StartCore();
        }

        protected virtual void StartCore()
        {
            Machine.SendEvent(new ParamEvent<string>(Transition));
        }

        protected void StateEnded(Event e)
        {
            // Any posted string event with the same name completes the step, whoever sent it.
            // Other events are ignored and leave the handler attached.
            if (e is ParamEvent<string> stringEvent && stringEvent.Param == Transition)
            {
                Unsubscribe();
                this.RaiseDoneEvent();
            }
        }

        private void Subscribe()
        {
            if (Machine != null)
            {
                Machine.EventPosted += this.StateEnded;
            }
        }

        private void Unsubscribe()
        {
            if (Machine != null)
            {
                Machine.EventPosted -= this.StateEnded;
            }
        }
    }
}
