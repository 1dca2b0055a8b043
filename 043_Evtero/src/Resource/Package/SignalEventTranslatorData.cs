/*
 * Translator record holding a source index, a signal name index, and three indices that locate the
 * parameter type, target state and target rule lists.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SignalEventTranslatorData
    {
        public uint SourceIndex;
        public uint SignalNameIndex;
        public uint ParameterTypesIndices;
        public uint TargetStatesIndices;
        public uint TargetRulesIndices;
    }
}
