/*
 * Describes one axis of a size requirement as a minimum, a preferred size and a share of free
 * space, with helpers that combine two requirements or a whole list of them.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Evtero.Layouts.Segments
{
    public struct SegmentInfo
    {
        public int MinimumSize;
        public float PrefferedSize;
        public int FreeSpacePart;

        public static bool Equals(in SegmentInfo info1, in SegmentInfo info2)
        {
            // Preferred sizes are compared exactly as floats.
            return info1.MinimumSize == info2.MinimumSize && info1.PrefferedSize == info2.PrefferedSize &&
                   info1.FreeSpacePart == info2.FreeSpacePart;
        }

        public static void Add(ref SegmentInfo info1, ref SegmentInfo info2, out SegmentInfo res)
        {
            res.MinimumSize = info1.MinimumSize + info2.MinimumSize;
            res.PrefferedSize = info1.PrefferedSize + info2.PrefferedSize;
            res.FreeSpacePart = info1.FreeSpacePart + info2.FreeSpacePart;
        }

        /// <summary>
        /// Takes each field's maximum separately, so the result can mix inputs: {10, 30, 1} and
        /// {20, 25, 0} give {20, 30, 1}.
        /// </summary>
        public static void Max(ref SegmentInfo info1, ref SegmentInfo info2, out SegmentInfo res)
        {
            res.MinimumSize = info1.MinimumSize > info2.MinimumSize ? info1.MinimumSize : info2.MinimumSize;
            res.PrefferedSize = info1.PrefferedSize > info2.PrefferedSize ? info1.PrefferedSize : info2.PrefferedSize;
            res.FreeSpacePart = info1.FreeSpacePart > info2.FreeSpacePart ? info1.FreeSpacePart : info2.FreeSpacePart;
        }


        public static void Sum(IReadOnlyList<SegmentInfo> segmentInfos, out SegmentInfo result)
        {
            // Starts from Empty, so an empty list yields all zeros.
            result = Empty;
            
            for (int c = 0; c < segmentInfos.Count; c++)
            {
                SegmentInfo item = segmentInfos[c];
                Add(ref result, ref item, out result);
            }
        }

        public static void Max(IReadOnlyList<SegmentInfo> segmentInfos, out SegmentInfo result)
        {
            // Starting from Empty also floors every field of the result at zero.
            result = Empty;
            for (int c = 0; c < segmentInfos.Count; c++)
            {
                SegmentInfo item = segmentInfos[c];
                Max(ref result, ref item, out result);
            }
        }

        public static readonly SegmentInfo Empty = (SegmentInfo) new SegmentInfo()
        {
            MinimumSize = 0,
            PrefferedSize = 0.0f,
            FreeSpacePart = 0
        };

    }
}
