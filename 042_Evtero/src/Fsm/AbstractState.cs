/*
 * Base of every state in a hierarchical state machine. A state registers itself in its parent's
 * child collection through ParentState and uses the frame pulse of the nearest ancestor that has
 * one. It moves through the entering, entered and exited statuses via DoEntering, DoEnter and
 * DoExit. Each of these can run an interval action through a lazily created ActionActivator before
 * calling the subclass hook and raising its event. DoFinish ends any running action, raises
 * Finished when IsFinished holds, and repeats the check up the parent chain.
 */
using System;
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Events;
using Evtero.Actions.Interval;


namespace Evtero.Fsm
{
    public abstract class AbstractState
    {
        public string Id;

        public abstract bool IsFinished();

        public event Action Entering;
        public event Action Entered;
        public event Action EnterActionDone;
        public event Action Exited;
        public event Action Finished;


        private ActionActivator _activator;
        private IFramePulse _framePulse;
        private BaseState _parentState;
        private StateStatus _stateStatus;


        public AbstractIntervalAction EnteringAction;
        public AbstractIntervalAction EnterAction;
        protected AbstractState(BaseState parent)
        {
            ParentState = parent;
        }

        public IFramePulse FramePulse
        {
            get
            {
                IFramePulse pulse = _framePulse;
                // Walks toward the root until some state has a pulse, and returns null if none
                // does.
                for (AbstractState state = this;
                     pulse == null && state != null;
                     pulse = state._framePulse, state = state.ParentState) ;

                return pulse;
            }
            set
            {
                _framePulse = value;
            }
        }

        public AbstractState Root
        {
            get
            {
                
                AbstractState currentState = this;
                while (currentState._parentState != null)
                {
                    currentState = currentState._parentState;
                }

                return currentState;
            }
        }

        public BaseState ParentState
        {
            get
            {
                return _parentState;
            }
            set
            {
                // Moving a state removes it from the old parent's children immediately and adds it
                // to the new parent's children. Setting the same parent again does nothing.
                if (value != _parentState)
                {
                    if (_parentState != null)
                    {
                        _parentState.childs.Remove(this, Evtero.Components.ComponentRemoveMode.Immediate);
                    }

                    if (value != null)
                    {
                        value.childs.Add(this);
                    }

                    _parentState = value;
                }
            }
        }

        public StateStatus Status
        {
            get
            {
                return _stateStatus;
            }
        }

        public void DoEntering(Evtero.Events.Event e)
        {
            if (EnteringAction != null)
            {
                // The activator is created on first use with the pulse found at that moment. A
                // pulse assigned to an ancestor later is therefore not used by this activator.
                if (_activator == null)
                {
                    _activator = new ActionActivator(FramePulse);
                }

                // Assigning Action stops any action the activator was still driving, without
                // ending it.
                _activator.Action = EnteringAction;
                _activator.Start();
            }

            OnEntering(e);
            // The status changes only after the hook, so children are entered while this state
            // still reports its previous status.
            _stateStatus = StateStatus.Entering;
            if (Entering != null)
            {
                Entering();
            }
        }

        public void DoEnter(Evtero.Events.Event e)
        {
            if (EnterAction != null)
            {
                if (_activator == null)
                {
                    _activator = new ActionActivator(FramePulse);
                }

                _activator.Action = EnterAction;
                // Subscribed so that EnterActionDone is raised when the enter action completes.
                // DoExit and DoFinish remove this subscription.
                _activator.Action.Done += Action_Done;
                _activator.Start();
            }
            OnEntered(e);

            _stateStatus = StateStatus.Entered;
            if (Entered != null)
            {
                Entered();
            }
        }

        private void Action_Done()
        {
            if (EnterActionDone != null)
            {
                EnterActionDone();
            }
        }

        public void DoExit(Evtero.Events.Event e)
        {
            if (_activator != null)
            {
                // Ending the activator ends its action and raises that action's Done. If the enter
                // action was still running, EnterActionDone therefore fires here, before the
                // handler is removed.
                _activator.End();
                if (_activator.Action != null)
                {
                    _activator.Action.Done -= Action_Done;
                }
            }
            OnExit(e);
            _stateStatus = StateStatus.Exited;
            if (Exited != null)
            {
                Exited();
            }
        }

        public void DoFinish()
        {
            if (_activator != null)
            {
                _activator.End();
                if (_activator.Action != null)
                {
                    _activator.Action.Done -= Action_Done;
                }
            }

            if (IsFinished())
            {
                if (Finished != null)
                {
                    Finished();
                }
            }

            // Finishing bubbles to every ancestor, and each ancestor raises Finished only if its
            // own IsFinished holds.
            if (ParentState != null)
            {
                ParentState.DoFinish();
            }
        }

        private static readonly IReadOnlyList<AbstractState> EmptyChildsList = new List<AbstractState>(0);

        protected abstract void OnEntering(Evtero.Events.Event e);
        protected abstract void OnEntered(Evtero.Events.Event e);
        protected abstract void OnExit(Evtero.Events.Event e);

        
        public T FindStateById<T>(string id) where T : class
        {
            return FindStateById(id) as T;
        }

        public IReadOnlyList<T> FindAllStatesById<T>(string id) where T : class
        {
            var states = new List<T>();
            FindAllStatesById(id, states);
            return states;
        }
        
        public AbstractState FindStateById(string id)
        {
            // Searches depth first, and the first match in child order wins. Returns null when
            // nothing matches.
            var result = Id == id ? this : null;
            if (result != null)
            {
                return result;
            }
            var childs = Children;
            for (var i = 0; i < childs.Count; i++)
            {
                result = childs[i].FindStateById(id);
                if (result != null)
                {
                    break;
                }
            }
            return result;
        }

        private void FindAllStatesById<T>(string id, ICollection<T> collection) where T: class
        {
            // Only states that match the id and are of type T are collected, but every child is
            // searched either way.
            var result = this as T;
            if (Id == id && result != null)
            {
                collection.Add(result);
            }

            var childs = Children;
            for (var i = 0; i < childs.Count; i++)
            {
                childs[i].FindAllStatesById(id, collection);
            }
        }
        
        /// <summary>
        /// Leaf states have no children, and BaseState overrides this with its child collection.
        /// </summary>
        public virtual IReadOnlyList<AbstractState> Children
        {
            get
            {
                return EmptyChildsList;
            }
        }

        public override string ToString()
        {
            return GetType().Name + "(" + Id + ")";
        }
    }
}
