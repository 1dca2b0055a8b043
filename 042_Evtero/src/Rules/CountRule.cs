/*
 * Passes on the event that brings the number of inner passes up to the target count, then counts
 * again from zero.
 */
namespace Evtero.Rules
{
    public class CountRule : AbstractHolderRule
    {
        private readonly int _positiveTestCount;
        private int _currentCount;
        public CountRule(IRule rule, int positiveTestCount) : base(rule)
        {
            _positiveTestCount = positiveTestCount;
        }

        public override bool Test(Events.Event ev)
        {
            // Clearing at the start of the next call leaves CurrentCount equal to the target until
            // another event arrives.
            if (_currentCount == _positiveTestCount) _currentCount = 0;
            _currentCount += _rule.Test(ev) ? 1 : 0;
            return _currentCount == _positiveTestCount;

        }

        public override void Reset()
        {   
            base.Reset();
            _currentCount = 0;
        }

        public int CurrentCount => _currentCount;

        public int PositiveTestCount => _positiveTestCount;
    }
}
