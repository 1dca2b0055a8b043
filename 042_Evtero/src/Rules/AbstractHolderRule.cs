/*
 * Base for rules that wrap one inner rule, expose it through Rule and pass Reset on to it;
 * subclasses decide how its result is used.
 */
namespace Evtero.Rules
{
    public abstract class AbstractHolderRule : IRule
    {
        protected readonly IRule _rule;

        protected AbstractHolderRule(IRule rule)
        {
            _rule = rule;
        }
        public abstract bool Test(Events.Event ev);

        public virtual void Reset() => _rule.Reset();

        public IRule Rule => _rule;
    }
}
