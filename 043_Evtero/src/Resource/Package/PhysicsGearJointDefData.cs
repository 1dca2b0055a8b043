/*
 * Gear joint settings: a CollideConnected flag and a ratio, eight bytes in all.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PhysicsGearJointDefData
    {
        public int CollideConnected;
        public float Ratio;
    }
}
