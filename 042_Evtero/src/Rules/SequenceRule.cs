/*
 * Passes when its child rules have passed in order. Only the rule at the current index sees each
 * event; a failure keeps the position and a pass moves on.
 */
namespace Evtero.Rules
{
    public class SequenceRule : AbstractCompositeRule
    {
        private int _currentTestIndex;
        public SequenceRule(params IRule[] rules) : base(rules)
        {
        }

        public override bool Test(Events.Event ev)
        {
            // After a completed sequence, the next event starts again from the first rule.
            if (_currentTestIndex == _rules.Length)
                _currentTestIndex = 0;
            _currentTestIndex += _rules[_currentTestIndex].Test(ev) ? 1 : 0;
            return _currentTestIndex == _rules.Length;
        }

        public override void Reset()
        {
            base.Reset();
            _currentTestIndex = 0;
        }

        public int CurrentTestIndex => _currentTestIndex;
    }
}
