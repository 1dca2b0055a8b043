/*
 * Holds two floats and reaches them by pointer offset from Item0, which relies on Item1 being
 * stored right after it. The fixed statement pins the struct while the pointer is in use. Verify
 * is the only bounds check, and it exists only in DEBUG builds.
 */
using System.Diagnostics;

namespace Evtero.Physics.Common
{

    public unsafe struct Array2OfFloat
    {
        public float Item0;
        public float Item1;

        public float this[int index]
        {
            get
            {
                Verify(index);
                fixed (float* p = &Item0) { return *(p + index); }
            }
            set
            {
                Verify(index);
                fixed (float* p = &Item0) { *(p + index) = value; }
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
