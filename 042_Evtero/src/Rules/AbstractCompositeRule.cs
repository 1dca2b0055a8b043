using Evtero.Events;
using System.Collections.Generic;

namespace Evtero.Rules
{
    /// <summary>
    /// Generic rule wrapper with one or more inner rules for composite rules
    /// </summary>
    public abstract class AbstractCompositeRule : ICompositeRule
    {
        protected readonly IRule[] _rules;

        public abstract bool Test(Event ev);

        protected AbstractCompositeRule(IRule[] rules)
        {
            // Keeps the caller's array itself, not a copy, so Rules reflects any later changes to
            // it.
            _rules = rules;
        }

        /// <summary>
        /// Overrides should call this so every inner rule is still reset.
        /// </summary>
        public virtual void Reset()
        {
            for (int c = 0; c < _rules.Length; c++)
            {
                _rules[c].Reset();
            }
        }

        public IReadOnlyList<IRule> Rules => _rules;
    }
}
