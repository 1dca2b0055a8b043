/*
 * Passes only when exactly the given number of child rules pass, and every child is tested on each
 * event. Example: with three children and number 2, two passes succeed and three fail.
 */
namespace Evtero.Rules
{
    public class NumberRule : AbstractCompositeRule
    {
        private readonly int _positiveRulesNumber;
        public NumberRule(int positiveRulesNumber, params IRule[] rules) : base(rules)
        {
            _positiveRulesNumber = positiveRulesNumber;
        }

        public override bool Test(Events.Event ev)
        {
            int pRulesN = 0;
            for (int i = 0; i < _rules.Length; i++)
                pRulesN += _rules[i].Test(ev) ? 1 : 0;
            return _positiveRulesNumber == pRulesN;
        }

        public int PositiveRulesNumber => _positiveRulesNumber;
    }
}
