/*
 * Matches SignalEventTranslatorData, but with SignalName as a string and the three lists as
 * arrays.
 */
using Evtero.Utils;

namespace Evtero.Resource.Scene.V3
{
    public struct SignalEventTranslatorResource
    {
        public uint SourceIndex;
        public string SignalName;
        public UnsafeArray<int> ParameterTypes;
        public UnsafeArray<int> TargetStates;
        public UnsafeArray<int> TargetRules;
    }
}
