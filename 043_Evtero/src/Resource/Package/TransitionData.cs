/*
 * Transition record holding the source and target state indices and the index of its rule.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TransitionData
    {
        public uint SourceStateIndex;
        public uint TargetStateIndex;
        public uint RuleIndex;
    }
}
