/*
 * State with a StateType code, a string Id and a child array; StateTypesCount, 3, is one past
 * FinalState, 2.
 */
using Evtero.Utils;

namespace Evtero.Resource.Scene.V3
{
    public struct StateResource
    {
        public const int ExclusiveState = 0;
        public const int ParallelState = 1;
        public const int FinalState = 2;
        public const int StateTypesCount = 3;
        public int StateType;
        public string Id;
        public UnsafeArray<int> Children;
    }
}
