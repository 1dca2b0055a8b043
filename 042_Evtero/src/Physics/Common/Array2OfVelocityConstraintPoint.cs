/*
 * Holds two VelocityConstraintPoint values and indexes them by pointer offset from Item0. Only the
 * indexer is marked unsafe. Each access copies the whole struct, so callers must write a modified
 * point back through the setter. Index checks run only in DEBUG builds.
 */
using System.Diagnostics;
using Evtero.Physics.Dynamics.Contacts;

namespace Evtero.Physics.Common
{

    struct Array2OfVelocityConstraintPoint
    {
        public VelocityConstraintPoint Item0;
        public VelocityConstraintPoint Item1;

        public unsafe VelocityConstraintPoint this[int index]
        {
            get
            {
                Verify(index);
                fixed (VelocityConstraintPoint* p = &Item0) { return *(p + index); }
            }
            set
            {
                Verify(index);
                fixed (VelocityConstraintPoint* p = &Item0) { *(p + index) = value; }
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
