using Evtero.Rules;
using Evtero.Events;

namespace Evtero.Fsm
{
    /// <summary>
    /// Transition linked with a rule.
    /// </summary>
    public class RuleTransition : AbstractTransition
    {
        /// <summary>
        /// May be left null, in which case the transition never fires.
        /// </summary>
        public IRule Rule;
        
        /// <summary>
        /// Build a rule transition with the specified state as target.
        /// </summary>
        /// <param name="targetState">Destination state of the transition.</param>
        /// <param name="sourceState">Source state of the transition. If null, it will be
        /// set by the source state which own it.</param>
        public RuleTransition(AbstractState targetState, BaseState sourceState = null) 
            : base(targetState, sourceState)
        {
        }

        public override bool EventTest(Event e)
        {
            // A missing rule rejects every event.
            return Rule != null && Rule.Test(e);
        }

        public override void Reset()
        {
            // Does nothing when no rule is attached.
            Rule?.Reset();
        }

        public override string ToString()
        {
            return $"{Rule}: {SourceState} -> {TargetState}";
        }
    }
}
