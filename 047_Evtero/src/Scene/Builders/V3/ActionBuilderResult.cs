/*
 * Holds the interval actions and connectors an action builder produces.
 */
using Evtero.Actions.Interval;

namespace Evtero.Scene.Builders.V3
{
    public struct ActionBuilderResult
    {
        public AbstractIntervalAction[] Actions;
        public IConnector[] Connectors;
    }
}
