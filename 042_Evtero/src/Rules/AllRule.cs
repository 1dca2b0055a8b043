/*
 * Passes only when every child rule passes; an empty set passes.
 */
namespace Evtero.Rules
{
    public class AllRule : AbstractCompositeRule
    {
        public AllRule(params IRule[] rules) : base(rules)
        {
        }

        public override bool Test(Events.Event ev)
        {
            bool testResult = true;
            for (int i = 0; i < _rules.Length; i++)
                testResult &= _rules[i].Test(ev);
            return testResult;
        }
    }
}
