/*
 * Pairs the horizontal and vertical size requirements of one element, with a field-by-field
 * equality test and an Empty value whose two axes are both the empty segment info.
 */
using System;
using System.Runtime.CompilerServices;
using Evtero.Layouts.Segments;

namespace Evtero.Layouts.Elements
{
    public struct ElementInfo
    {
        public SegmentInfo Width;
        public SegmentInfo Height;

        public static bool Equals(in ElementInfo info1, in ElementInfo info2)
        {
            return SegmentInfo.Equals(info1.Width, info2.Width) &&
                   SegmentInfo.Equals(info1.Height, info2.Height);
        }

        public static readonly ElementInfo Empty = (ElementInfo) new ElementInfo()
        {
            Width = SegmentInfo.Empty,
            Height = SegmentInfo.Empty,
        };
    }
}
