using Evtero.Rules;
using System.Collections.Generic;
using Evtero.Events;

namespace Evtero.Fsm
{
    /// <summary>
    /// Parallel state as a special hierarchical state machine. All childs are always active.
    /// </summary>
    public class ParallelState : BaseState
    {
        private readonly Dictionary<AbstractState, TransitionContext> _activeTransitionContext;

        /// <summary>
        /// Create a parallel state.
        /// </summary>
        /// <param name="capacity">Initial capacity for child states.</param>
        public ParallelState(int capacity = 0) : this(null, capacity)
        {
        }
        
        /// <summary>
        /// Build a parallel state.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="capacity">Initial capacity for child states.</param>
        public ParallelState(BaseState parent, int capacity = 0) : base(parent, capacity)
        {
            _activeTransitionContext = new Dictionary<AbstractState, TransitionContext>();
        }
        
        public override IReadOnlyList<AbstractState> GetActiveStates()
        {
            // Every child is reported as active at all times.
            return childs.All;
        }

        protected override void ProcessTriggeredTransitions(Event e, AbstractTransition transition)
        {
            var src = transition.SourceState;
            var state = transition.TargetState;
            // Only self-transitions are handled, which lets a child restart itself. Reference
            // comparison bypasses any overloaded equality.
            if ((object)state == (object)src)
            {
                TransitionContext ctx;
                // ctx stays null when this child has no pending restart.
                _activeTransitionContext.TryGetValue(src, out ctx);
                if (ctx != null)
                {
                    ctx.DoInterrupt();
                }

                ctx = new TransitionContext(transition);
                // For a self-transition the target is the source, so this removes the same key
                // that was stored.
                ctx.Released += c => _activeTransitionContext.Remove(c.TargetState);
                
                // Each child keeps at most one pending context, and a new restart replaces the old
                // one.
                _activeTransitionContext[state] = ctx;
                ctx.DoTrigger(e);
            }
        }

        protected override void OnExit(Event e)
        {
            base.OnExit(e);
            // Every pending restart is interrupted on exit.
            foreach (var ctx in new List<TransitionContext>(_activeTransitionContext.Values))
            {
                ctx.DoInterrupt();
            }
        }
    }
}
