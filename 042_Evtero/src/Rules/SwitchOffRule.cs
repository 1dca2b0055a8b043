/*
 * Passes on the first event the inner rule accepts, then fails without testing the inner rule
 * until Reset.
 */
namespace Evtero.Rules
{
    public class SwitchOffRule : AbstractHolderRule
    {
        private bool _test;
        public SwitchOffRule(IRule rule) : base(rule)
        {
            _test = false;
        }

        public override bool Test(Events.Event ev)
        {
            if(!_test)
                return _test = _rule.Test(ev);
            return false;
        }

        public override void Reset()
        {
            base.Reset();
            _test = false;
        }

        public bool CurrentState => _test;
    }
}
