/*
 * Holds two values of any T, read and written by position through a switch, so no pointers are
 * needed. Verify runs only in DEBUG builds. In other builds, reading an index outside 0 and 1
 * returns default(T), and writing to one does nothing.
 */
using System.Diagnostics;

namespace Evtero.Physics.Common
{

    struct Array2<T>
    {
        public T Item0;
        public T Item1;

        public T this[int index]
        {
            get
            {
                Verify(index);

                switch (index)
                {
                    case 0: return Item0;
                    case 1: return Item1;
                    default: return default(T);
                }
            }
            set
            {
                Verify(index);

                switch (index)
                {
                    case 0: Item0 = value; break;
                    case 1: Item1 = value; break;
                }
            }
        }

        [Conditional("DEBUG")]
        static void Verify(int index)
        {
            if (index < 0 || 2 <= index)
            {
                throw new System.ArgumentOutOfRangeException();
            }
        }
    }

}
