using Evtero.Rules;
using System;
using System.Collections.Generic;
using Evtero.Events;

namespace Evtero.Fsm
{
    /// <summary>
    /// Exclusive state as a special hierarchical state machine. Exactly on child is active
    /// at a given time. The first added children is an entering state (or until InitialState
    /// change)
    /// </summary>
    public class ExclusiveState : BaseState
    {
        /// <summary>
        /// Holds at most one child. It is a list only so it can be returned from GetActiveStates.
        /// </summary>
        private readonly List<AbstractState> _activeState;
        private TransitionContext _activeContext;
        private AbstractState _initialState;
        /// <summary>
        /// Create an exclusive state.
        /// </summary>
        /// <param name="capacity">Initial capacity for child states.</param>
        public ExclusiveState(int capacity = 0) : this(null, capacity)
        {
        }

        /// <summary>
        /// Create an exclusive state.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="capacity">Initial capacity for child states.</param>
        public ExclusiveState(BaseState parent, int capacity = 0) : base(parent, capacity)
        {
            _activeState = new List<AbstractState>(1);
            childs.ComponentAdded += OnChildrenAdded;
        }

        private void OnChildrenAdded(AbstractState child)
        {
            // The first child added becomes the entering state, unless InitialState was already
            // set.
            if (_initialState == null) _initialState = child;
        }

        /// <summary>
        /// By set this value to not null before the state machine is started, it
        /// becomes an entering value. You can defer it through entering of the
        /// machine but it may lead some weird behaviour.
        /// </summary>
        public AbstractState InitialState
        {
            get { return _initialState; }
            set
            {
                // Null is accepted and leaves no entering state. Any other value must be a direct
                // child of this state, or InvalidOperationException is thrown.
                if (value != null && value.ParentState != this)
                {
                    throw new InvalidOperationException();
                }
                _initialState = value;
            }
        }
        
        protected override void ProcessTriggeredTransitions(Event e, AbstractTransition transition)
        {
            var src = transition.SourceState;
            var state = transition.TargetState;
            if (state != null)
            {
                // Only one transition context may run at a time, so a pending one is interrupted
                // before the next starts.
                if (_activeContext != null)
                {
                    _activeContext.DoInterrupt();
                }

                var ctx = new TransitionContext(transition);
                ctx.Released += c => _activeContext = null;

                _activeContext = ctx;
                // The source is swapped for the target so the list still names only the single
                // active child.
                _activeState.Remove(src);
                _activeState.Add(state);

                // Triggered last, so the active list already names the target when the transition
                // runs.
                ctx.DoTrigger(e);
            }
        }

        public override IReadOnlyList<AbstractState> GetActiveStates()
        {
            // This is the live list, not a copy, so callers see later switches.
            return _activeState;
        }

        protected override void OnEntering(Event e)
        {
            if (_initialState != null)
            {   
                // Filled before base.OnEntering runs, so the initial child is already listed as
                // active.
                _activeState.Add(_initialState);
            }
            base.OnEntering(e);
        }

        protected override void OnExit(Event e)
        {
            base.OnExit(e);
            // Runs after base.OnExit, so the active child is still listed while the base exit
            // logic runs.
            if (_activeContext != null)
            {
                _activeContext.DoInterrupt();
                
            }
            _activeState.Clear();
        }
    }
}
