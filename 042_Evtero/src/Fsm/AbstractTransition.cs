/*
 * A transition between two states, matched against events by the subclass's EventTest. Setting
 * SourceState moves the transition into that state's transition list. DoTrigger starts the
 * optional interval Action on the source state's frame pulse and hooks the context's DoFinish to
 * the action's Done. With no action, DoTrigger finishes the context at once. DoInterrupt unhooks
 * and ends a running action, and DoFinish unhooks it and raises Finished.
 */
using System;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Actions.Interval;


namespace Evtero.Fsm
{
    public abstract class AbstractTransition
    {
        public string Id;
        private readonly AbstractState _targetState;

        public AbstractIntervalAction Action;
        private BaseState _sourceState;

        public abstract bool EventTest(Event e);

        public event Action<Event> Triggered;
        public event Action Finished;
        public event Action Interrupted;


        private ActionActivator _activator;
        protected AbstractTransition(AbstractState targetState, BaseState sourceState = null)
        {
            _targetState = targetState;
            SourceState = sourceState;
        }
        
        public BaseState SourceState
        {
            get
            {
                return _sourceState;
            }
            set
            {
                if (value != _sourceState)
                {
                    if (_sourceState != null)
                    {
                        _sourceState.transitions.Remove(this);
                    }

                    if (value != null)
                    {
                        value.transitions.Add(this);
                    }

                    _sourceState = value;
                }
            }
        }

        public AbstractState TargetState
        {
            get
            {
                return _targetState;
            }
        }

        public virtual void Reset()
        {
        }
        protected virtual void OnTrigger(Event e)
        {
        }

        protected virtual void OnFinished()
        {
        }

        protected virtual void OnInterrupted()
        {

        }

        public void DoTrigger(TransitionContext context)
        {
            if (Action != null)
            {
                if (_activator == null)
                {
                    // The activator takes the source state's pulse, so DoTrigger requires a source
                    // state.
                    _activator = new ActionActivator(_sourceState.FramePulse);
                }

                _activator.Action = Action;
                _activator.Start();
                // Hooked after Start, which only begins the action, so completion arrives through
                // a later pulse or an End call.
                _activator.Action.Done += context.DoFinish;
                OnTrigger(context.Event);
                if (Triggered != null)
                {
                    Triggered(context.Event);
                }
            }
            else
            {
                
                OnTrigger(context.Event);
                if (Triggered != null)
                {
                    Triggered(context.Event);
                }

                // With no action, the context finishes before DoTrigger returns, which completes
                // entry into the target during this same call.
                context.DoFinish();
            }
        }
        
        public void DoInterrupt(TransitionContext context)
        {
            if (_activator != null && _activator.Action != null)
            {
                // Unhooking comes first because ending the action raises Done, which would
                // otherwise finish the context that is being interrupted.
                _activator.Action.Done -= context.DoFinish;
                _activator.End();
            }
            
            OnInterrupted();
            if (Interrupted != null)
            {
                Interrupted.Invoke();
            }
        }
        
        public void DoFinish(TransitionContext context)
        {
            if (_activator != null && _activator.Action != null)
            {
                // Removing the handler keeps this context from being finished again when the same
                // action completes on a later trigger.
                _activator.Action.Done -= context.DoFinish;    
            }
            
            OnFinished();
            if(Finished!=null)
                Finished();
        }
        
        
    }
}
