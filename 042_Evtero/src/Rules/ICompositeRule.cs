/*
 * A rule that also exposes the read-only list of rules it contains.
 */
using System.Collections.Generic;

namespace Evtero.Rules {
    public interface ICompositeRule : IRule {
        IReadOnlyList<IRule> Rules { get; }
    }
}
