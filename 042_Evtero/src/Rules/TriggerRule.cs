/*
 * Flips its state each time the inner rule passes and returns that state; the inner rule sees
 * every event. Example: pass, fail, pass gives true, true, false.
 */
namespace Evtero.Rules
{
    public class TriggerRule : AbstractHolderRule
    {
        private bool _test;
        public TriggerRule(IRule rule) : base(rule)
        {
            _test = false;
        }

        public override bool Test(Events.Event ev)
        {
            return _test = _rule.Test(ev) ? !_test : _test;
        }

        public override void Reset()
        {
            base.Reset();
            _test = false;
        }

        public bool CurrentState => _test;
    }
}
