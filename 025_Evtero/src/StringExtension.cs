/*
 * String helpers: a length that treats null as 0, and a reversal that keeps UTF-16 surrogate pairs
 * in their original order. Reverse writes into the given string's own character buffer through a
 * fixed pointer, and CopyReverse first copies the text, then reverses the copy.
 */
using System.Runtime.CompilerServices;

namespace Evtero
{
    public static class StringExtension
    {
        public static int SafeLength(this string text)
        {
            return string.IsNullOrEmpty(text) ? 0 : text.Length;
        }

        public static unsafe string CopyReverse(this string source)
        {
            string reversed;
            fixed (char* pSource = source)
            {
                reversed = new string(pSource);
                Reverse(reversed);
            }
            return reversed;
        }

        public static unsafe void Reverse(this string source)
        {
            fixed (char* pSource = source)
            {
                var pBefore = pSource;
                var pAfter = pSource + (source.Length - 1);

                // Swaps mirrored characters up to half the length; with an odd length the middle
                // character stays in place.
                for (var i = 0; i < (source.Length >> 1); i++)
                {
                    var temp = *pBefore;
                    *pBefore = *pAfter;
                    *pAfter = temp;

                    pBefore++;
                    pAfter--;
                }

                pBefore = pSource;
                // Reversing puts each surrogate pair in low-high order: for a, H, L, with H and L
                // one pair, the first pass gives L, H, a. This pass sees the high half after the
                // low one, swaps them back to H, L, a and steps past the pair.
                for (var i = 0; i < (source.Length - 1); i++)
                {
                    var before = *pBefore;
                    var after = *(pBefore + 1);

                    if (char.IsSurrogatePair(after, before))
                    {
                        *pBefore = after;
                        *(++pBefore) = before;
                        i++;
                    }

                    pBefore++;
                }
            }
        }
    }
}
