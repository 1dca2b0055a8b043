/*
 * Property record holding a name index and a signed ValueType code.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PropertyData
    {
        public uint NameIndex;
        public int ValueType;
    }
}
