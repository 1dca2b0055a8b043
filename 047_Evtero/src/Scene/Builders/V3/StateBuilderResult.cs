/*
 * Holds the states a state builder produces, as one array.
 */
using Evtero.Fsm;

namespace Evtero.Scene.Builders.V3
{
    public struct StateBuilderResult
    {
        public AbstractState[] States;
    }
}
