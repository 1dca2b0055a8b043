/*
 * Seven signed indices that bind a joint of JointType to two body nodes; Joint1Index and
 * Joint2Index refer to further joints.
 */
using System.Runtime.InteropServices;

namespace Evtero.Resource.Package
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct PhysicsJointBindingData
    {
        public int IdIndex;
        public int JointIndex;
        public int JointType;
        public int BodyNodeAIndex;
        public int BodyNodeBIndex;
        public int Joint1Index;
        public int Joint2Index;
    }
}
