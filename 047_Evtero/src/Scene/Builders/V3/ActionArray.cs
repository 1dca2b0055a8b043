/*
 * Holds interval actions, their connectors and an integer current index as public fields.
 */
using Evtero.Actions.Interval;

namespace Evtero.Scene.Builders.V3
{
    public class ActionArray
    {
        public AbstractIntervalAction[] Actions;

        public IConnector[] Connectors;

        public int CurrentIndex;
    }
}
