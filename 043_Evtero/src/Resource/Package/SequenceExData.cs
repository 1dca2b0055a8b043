/*
 * Sequence record holding the index of its children, a time function type, and an index locating
 * that function's parameter list.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct SequenceExData
    {
        public uint ChildrenIndex;
        public int TimeFunctionType;
        public uint TimeFunctionParametersIndicesIndex;
    }
}
