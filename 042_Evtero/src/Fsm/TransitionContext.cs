/*
 * Carries one firing of a transition from trigger to finish or interrupt. For a transition between
 * different states, DoTrigger exits the source and starts entering the target, and DoFinish
 * completes that entry once the transition's action is done. A self-transition only completes a
 * pending enter of its target. Released is raised before finishing or interrupting.
 */
using System;
using Evtero.Events;

namespace Evtero.Fsm
{
    public class TransitionContext
    {
        public readonly AbstractTransition Transition;
        public readonly AbstractState SourceState;
        public readonly AbstractState TargetState;

        public event Action<TransitionContext> Released;

        public Event Event;

        private readonly bool _changingState;

        public TransitionContext(AbstractTransition transition)
        {
            Transition = transition;
            TargetState = transition.TargetState;
            SourceState = transition.SourceState;

            // Compared once at construction, so later changes to the transition's source do not
            // affect this context.
            _changingState = Transition.SourceState != Transition.TargetState;
        }

        public void DoTrigger(Event e)
        {
            Event = e;

            if (_changingState)
            {

                SourceState.DoExit(e);
                TargetState.DoEntering(e);
            }
            else if (TargetState.Status == StateStatus.Entering)
            {
                TargetState.DoEnter(e);
            }

            Transition.DoTrigger(this);
        }

        public void DoInterrupt()
        {
            if (Released != null)
            {
                Released(this);
            }

           Transition.DoInterrupt(this);
        }

        public void DoFinish()
        {
            if (Released != null)
            {
                Released(this);
            }
            
            if (_changingState)
            {
                // Runs after the transition's action is done, so the target becomes entered only
                // then.
                Transition.TargetState.DoEnter(Event);
            }
            
            Transition.DoFinish(this);
        }

    }
}
