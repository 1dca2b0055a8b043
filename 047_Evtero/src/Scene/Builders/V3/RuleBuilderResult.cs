/*
 * Holds the rules a rule builder produces, as one array.
 */
using Evtero.Rules;

namespace Evtero.Scene.Builders.V3
{
    public struct RuleBuilderResult
    {
        public IRule[] Rules;
    }
}
