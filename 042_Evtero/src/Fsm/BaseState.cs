/*
 * Composite state that owns child states and outgoing transitions and routes events through them.
 * The subclass decides which children are active through GetActiveStates and what a fired
 * transition does through ProcessTriggeredTransitions. ProcessEvent first lets each active child
 * handle the event recursively. It then takes, among that child's transitions, the last one whose
 * test passes and whose source and target are both children of this state. Entering, entered and
 * exit cascade to the active children, and Start, Stop and Restart drive the machine with a null
 * event.
 */
using System.Collections.Generic;
using Evtero.Events;
using Evtero.Components;
using Event = Evtero.Events.Event;
using System;

namespace Evtero.Fsm
{
    public abstract class BaseState : AbstractState, IEventListener
    {
        internal readonly List<AbstractTransition> transitions;
        protected internal readonly ComponentCollection<AbstractState> childs;

        private State _state;
        private bool _isFinished;

        public event Action<Event> EventPosted;

        

        protected BaseState(BaseState parent, int capacity = 0)
            : base(parent)
        {
            transitions = new List<AbstractTransition>();
            childs = new ComponentCollection<AbstractState>(capacity);
        }


        /// <summary>
        /// Assigning SourceState adds the transition to this list and removes it from any previous
        /// source. A null argument is ignored.
        /// </summary>
        public void AddTransition(AbstractTransition transition)
        {
            if (transition != null)
            {
                transition.SourceState = this;
            }
        }

        /// <summary>
        /// Searches only this state's own transitions and can return several with the same id. An
        /// empty list means no match.
        /// </summary>
        public IReadOnlyList<AbstractTransition> FindTransitionById(string id)
        {
            var transitions = new List<AbstractTransition>();
            for (var i = 0; i < this.transitions.Count; i++)
            {
                if (this.transitions[i].Id == id)
                {
                    transitions.Add(this.transitions[i]);
                }
            }

            return transitions;
        }

        public T FindTransitionById<T>(string id) where T : class
        {
            var matches = FindTransitionById(id);
            for (var i = 0; i < matches.Count; i++)
            {
                var match = matches[i] as T;
                if (match != null)
                {
                    return match;
                }
            }

            return null;
        }

        public IReadOnlyList<T> FindAllTransitionsById<T>(string id) where T : class
        {
            var transitions = new List<T>();
            FindAllTransitionsById(id, transitions);
            return transitions;
        }

         /// <summary>
         /// Recurses into composite children, so transitions of the whole subtree are collected in
         /// depth-first order.
         /// </summary>
         public void FindAllTransitionsById<T>(string id, ICollection<T> collection) where T : class
        {

            var transitions = this.transitions;
            for (int i = 0, count = transitions.Count; i < count; i++ )
            {
                var transition = transitions[i];
                if (transition.Id == id && transition is T)
                {
                    collection.Add(transition as T);
                }
            }


            var childs = this.childs.All;
            for (int i = 0; i < childs.Count; i++)
            {
                var state = childs[i] as BaseState;
                if (state != null)
                {
                    state.FindAllTransitionsById(id, collection);
                }
            }
                
        }
        

        public override IReadOnlyList<AbstractState> Children
        {
            get
            {
                return childs.All;
            }
        }

        public IReadOnlyList<AbstractTransition> Transitions
        {
            get
            {
                return transitions;
            }
        }

        public bool BlockEvents
        {
            get;
            set;
        }


        public void SendEvent(Event e)
        {
            ProcessEvent(e);
        }


        public AbstractTransition ProcessEvent(Event e)
        {
            AbstractTransition processedTransition = null;


            // A blocked or finished state ignores the event, returns null and does not raise
            // EventPosted.
            if (!BlockEvents && !_isFinished
            )
            {
                var activeStates = GetActiveStates();
                for (var k = 0; k < activeStates.Count; k++)
                {
                    
                    var state = activeStates[k] as BaseState;
                    if (state != null)
                    {
                        var childActiveTransition = state.ProcessEvent(e);
                        if (childActiveTransition != null)
                        {
                            // The returned transition is the last one fired in active-state order.
                            // A match at this level replaces one reported by the same child.
                            processedTransition = childActiveTransition;
                        }

                        var transitions = state.transitions;
                        AbstractTransition matchTransition = null;
                        for (int i = 0; i < transitions.Count; i++)
                        {
                            var transition = transitions[i];
                            if (transition.EventTest(e)
                                && transition.SourceState.ParentState == this
                                && transition.TargetState.ParentState == this
                            )
                            {
                                matchTransition = transition;
                            }    
                        }

                        if (matchTransition != null)
                        {

                            ProcessTriggeredTransitions(e, matchTransition);

                            
                            processedTransition = matchTransition;
                        }
                    }
                }


                // Raised after routing by every state that processes the event, nested states
                // included.
                if (EventPosted != null)
                {
                    EventPosted(e);
                }
            }
            
            return processedTransition;
        }

        

        public abstract IReadOnlyList<AbstractState> GetActiveStates();

        protected abstract void ProcessTriggeredTransitions(Event e, AbstractTransition transition);

        public override bool IsFinished()
        {
            if (!_isFinished)
            {
                var activeStates = GetActiveStates();
                // A state with no active children never counts as finished.
                if (activeStates.Count == 0)
                {
                    return false;
                }
                
                for (var i = 0; i < activeStates.Count; i++)
                {
                    if (!activeStates[i].IsFinished())
                    {
                        return false;
                    }
                }

                // Cached until OnExit clears it, so later changes in the children do not undo it.
                _isFinished = true;
            }

            return true;
        }


        protected override void OnEntering(Event e)
        {
            // Each outgoing transition's Reset runs on every entry, before the children are
            // entered.
            for (int i = 0; i < transitions.Count; i++ )
            {
                transitions[i].Reset();
            }

            var activeStates = GetActiveStates();
            for (int i = 0; i < activeStates.Count; i++)
            {
                activeStates[i].DoEntering(e);
            }
        }

        protected override void OnEntered(Event e)
        {
            var activeStates = GetActiveStates();
            for (int i = 0; i < activeStates.Count; i++)
            {
                activeStates[i].DoEnter(e);
            }
        }

        protected override void OnExit(Event e)
        {
            var activeStates = GetActiveStates();
            for (int i = 0; i < activeStates.Count; i++)
            {
                activeStates[i].DoExit(e);
            }
            // Cleared after the children exit, so the state can finish again after it is
            // re-entered.
            _isFinished = false;
        }


        public void Start()
        {
            // Repeated Start calls do nothing until Stop, so the entry chain runs once per start.
            if (_state == State.Running)
            {
                return;
            }

            _state = State.Running;

            // Entering then entered run back to back, so the enter actions start in the same call.
            DoEntering(null);
            DoEnter(null);
        }

        public void Stop()
        {
            if (_state == State.NotRunning)
            {
                return;
            }

            _state = State.NotRunning;

            DoExit(null);
        }

        public void Restart()
        {
            Stop();
            Start();
        }
    }
}
