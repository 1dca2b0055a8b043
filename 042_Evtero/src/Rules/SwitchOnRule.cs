/*
 * Latches on: fails until the inner rule first passes, then passes for every event without testing
 * the inner rule until Reset.
 */
namespace Evtero.Rules
{
    public class SwitchOnRule : AbstractHolderRule
    {
        private bool _test;
        public SwitchOnRule(IRule rule) : base(rule)
        {
            _test = false;
        }

        public override bool Test(Events.Event ev)
        {
            if (!_test)
                return _test = _rule.Test(ev);
            return true;
        }

        public override void Reset()
        {
            base.Reset();
            _test = false;
        }

        public bool CurrentState => _test;
    }
}
