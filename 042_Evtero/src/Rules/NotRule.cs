/*
 * Inverts the wrapped rule's result for each event.
 */
namespace Evtero.Rules
{
    public class NotRule : AbstractHolderRule
    {
        public NotRule(IRule rule) : base(rule)
        {
        }

        public override bool Test(Events.Event ev)
        {
            return !_rule.Test(ev);
        }
    }
}
