// ReSharper disable BuiltInTypeReferenceStyle
namespace Evtero.Utils
{
    public static unsafe class UnsafeExtension
    {
        /// <summary>
        /// Compares count bytes at the two pointers without bounds checks, so both must point at
        /// count readable bytes.
        /// </summary>
        public static bool Compare(byte* a1, byte* a2, int count)
        {
            // end marks the largest multiple of 16 bytes, and each pass of the loop compares two
            // longs.
            byte* end = a1 + (count & ~(16 - 1));

            while (a1 != end)
            {
                if (*(long*)a1 != *(long*)a2) return false;
                a1 += sizeof(long);
                a2 += sizeof(long);

                if (*(long*)a1 != *(long*)a2) return false;
                a1 += sizeof(long);
                a2 += sizeof(long);
            }

            // The low bits of count cover the remaining 0 to 15 bytes. Example: 29 is 16 + 8 + 4 +
            // 1, so the loop runs once, the 8, 4 and 1 steps run, and the 2 step is skipped.
            if ((count & 8) != 0)
            {
                if (*(long*)a1 != *(long*)a2) return false;
                a1 += sizeof(long);
                a2 += sizeof(long);
            }

            if ((count & 4) != 0)
            {
                if (*(int*)a1 != *(int*)a2) return false;
                a1 += sizeof(int);
                a2 += sizeof(int);
            }

            if ((count & 2) != 0)
            {
                if (*(short*)a1 != *(short*)a2) return false;
                a1 += sizeof(short);
                a2 += sizeof(short);
            }

            if ((count & 1) != 0)
            {
                if (*a1 != *a2) return false;
            }
            return true;
        }
    }
}
