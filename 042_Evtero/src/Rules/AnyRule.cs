/*
 * Passes when any child rule passes; an empty set fails.
 */
namespace Evtero.Rules
{
    public class AnyRule : AbstractCompositeRule
    {
        public AnyRule(params IRule[] rules) : base(rules)
        {
        }

        public override bool Test(Events.Event ev)
        {
            for (int i = 0; i < _rules.Length; i++)
                if (_rules[i].Test(ev)) return true;
            return false;
        }
    }
}
