/*
 * Holds two ManifoldPoint values and reaches them by pointer offset from Item0 inside a fixed
 * block. Each get or set copies the whole struct, so changing a field of a returned value leaves
 * the stored one unchanged. Index checks run only in DEBUG builds.
 */
using System.Diagnostics;
using Evtero.Physics.Collision;

namespace Evtero.Physics.Common
{

    public unsafe struct Array2OfManifoldPoint
    {
        public ManifoldPoint Item0;
        public ManifoldPoint Item1;

        public ManifoldPoint this[int index]
        {
            get
            {
                Verify(index);
                fixed (ManifoldPoint* p = &Item0) { return *(p + index); }
            }
            set
            {
                Verify(index);
                fixed (ManifoldPoint* p = &Item0) { *(p + index) = value; }
            }
        }

        [Conditional("DEBUG")]
        private static void Verify(int index)
        {
            if (index < 0 || 2 <= index)
            {
                throw new System.ArgumentOutOfRangeException();
            }
        }
    }

}
