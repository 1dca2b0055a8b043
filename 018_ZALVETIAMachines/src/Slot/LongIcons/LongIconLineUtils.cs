/*
 * Finds where a run of one icon value starts on a reel stripe and turns it into the row offset at
 * which a long icon is drawn, and builds the key under which long icon scenes are stored.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.LongIcons
{
    internal static class LongIconLineUtils
    {
        /// <param name="iconIndex">Icon index</param>
        /// <param name="rowIndex">First row where we found icon</param>
        /// <param name="iconLength">Max icon length</param>
        /// <param name="viewReel">Stripe for determining icon length</param>
        public static int GetCorrectLongIconLine(int iconIndex, int rowIndex, int iconLength, List<int> viewReel)
        {
            // Walks forward, then backward, from rowIndex while the stripe keeps the same icon
            // value; the run found is the long icon's visible part. If the run reaches row 0, the
            // icon may stick out above the view, so the result is its visible length minus
            // iconLength. Example: stripe [5,5,2], icon 5, row 0, length 3 gives -1. Stripe
            // [2,5,5], row 1 gives 1.
            var i = rowIndex;
            var index = iconIndex;

            var startCorrectIndex = i;
            var endCorrectIndex = i;
            for (int j = endCorrectIndex + 1; j < viewReel.Count; j++)
            {
                if (viewReel[j] == index)
                {
                    endCorrectIndex = j;
                }
                else
                {
                    break;
                }
            }
            for (int j = startCorrectIndex - 1; j >= 0; j--)
            {
                if (viewReel[j] == index)
                {
                    startCorrectIndex = j;
                }
                else
                {
                    break;
                }
            }
            var realIconLength = endCorrectIndex - startCorrectIndex + 1;
            return startCorrectIndex <= 0 ? realIconLength - iconLength : startCorrectIndex;
        }

        /// <summary>
        /// Same key scheme as LongIconModel's first long icon entry: index 3 gives 301.
        /// </summary>
        public static int GetLongIconIndex(this int iconIndex)
        {
            return (iconIndex * 100) + 1;
        }
    }
}
