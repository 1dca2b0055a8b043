/*
 * Starts with an embedded RuleData, so RuleType sits at offset 0, followed by ChildrenIndex.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SwitchRuleData
    {
        public RuleData RuleData;
        public uint ChildrenIndex;
    }
}
