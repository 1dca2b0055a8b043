/*
 * State record holding a signed StateType, an id index and an index that locates its children
 * list.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct StateData
    {
        public int StateType;
        public uint IdIndex;
        public uint ChildrenIndicesIndex;
    }
}
