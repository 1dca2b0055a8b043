/*
 * Mirrors the horizontal flow layout but builds rows starting from the last element, so a short
 * leftover row holds the first elements and is laid out as the last row. The overall calculation
 * groups from the end against the maximum width. CalculateElements repeats that grouping against
 * the actual width and keeps each row's widths in list order. It lays the rows out with the shared
 * linear strategy and writes the results back by walking the element indices downward.
 */
using System.Collections.Generic;
using Evtero.Layouts.Segments;

namespace Evtero.Layouts.Elements
{
    public class HorizontalReverseFlowStrategy : AbstractStrategy
    {
        public HorizontalReverseFlowStrategy() : base(4)
        {
        }

        public override void CalculateOverallElementInfo(in Size maxSize, in Rectangle padding, in Size spacing, IReadOnlyList<ElementInfo> elementInfos, out ElementInfo result)
        {
            Evtero.Layouts.Segments.SegmentInfo width  = Evtero.Layouts.Segments.SegmentInfo.Empty;
            Evtero.Layouts.Segments.SegmentInfo height = Evtero.Layouts.Segments.SegmentInfo.Empty;
            
            if (elementInfos.Count > 0)
            {
                int maxWidth = maxSize.Width - padding.X - padding.Width;
                // The last element opens the first row; the loop then walks toward index 0.
                Evtero.Layouts.Segments.SegmentInfo sectionWidth  = elementInfos[elementInfos.Count - 1].Width;
                Evtero.Layouts.Segments.SegmentInfo sectionHeight = elementInfos[elementInfos.Count - 1].Height;
            
                for (int c = elementInfos.Count - 2; c >= 0; c--)
                {
                    ElementInfo ei = elementInfos[c];
                    // Uses the same break rule as the forward flow, but rows fill backwards. With
                    // widths 40, 40, 40, room 100 and spacing 10, the last two elements share a
                    // row and the first is alone.
                    if (sectionWidth.PrefferedSize + ei.Width.PrefferedSize + spacing.Width > maxWidth)
                    {
                        Evtero.Layouts.Segments.SegmentInfo.Max(ref width, ref sectionWidth, out width);
                    
                        // Each closed row adds one vertical spacing; the final row, added after
                        // the loop, does not.
                        sectionHeight.MinimumSize += spacing.Height;
                        sectionHeight.PrefferedSize += spacing.Height;
                        Evtero.Layouts.Segments.SegmentInfo.Add(ref height, ref sectionHeight, out height);
                    
                        sectionWidth = elementInfos[c].Width;
                        sectionHeight = elementInfos[c].Height;
                    }
                    else
                    {
                        Evtero.Layouts.Segments.SegmentInfo.Max(ref sectionHeight, ref ei.Height, out sectionHeight);
                        sectionWidth.PrefferedSize += ei.Width.PrefferedSize;
                        sectionWidth.FreeSpacePart += ei.Width.FreeSpacePart;
                        if (ei.Width.MinimumSize > sectionWidth.MinimumSize) sectionWidth.MinimumSize = ei.Width.MinimumSize;
                        sectionWidth.PrefferedSize += spacing.Width;
                    }
                
                }
                Evtero.Layouts.Segments.SegmentInfo.Max(ref width, ref sectionWidth, out width);
                Evtero.Layouts.Segments.SegmentInfo.Add(ref height, ref sectionHeight, out height);
                
                int paddingWidth  = padding.X + padding.Width;
                int paddingHeight = padding.Y + padding.Height;
                
                width.MinimumSize += paddingWidth;
                width.PrefferedSize += paddingWidth;
            
                height.MinimumSize += paddingHeight;
                height.PrefferedSize += paddingHeight;
            }
            
            // Forces a free-space share of at least 1 on each axis, including for an empty list.
            if (width.FreeSpacePart == 0) width.FreeSpacePart = 1;
            if (height.FreeSpacePart == 0) height.FreeSpacePart = 1;
            
            result.Width  = width;
            result.Height = height;
        }

        public override void CalculateElements(in StrategyParameters parameters, in ElementInfo ei, IReadOnlyList<ElementInfo> elementInfos, Element[] elements)
        {

            List<List<SegmentInfo>> widths  = new List<List<SegmentInfo>>();
            List<SegmentInfo>       heights = new List<SegmentInfo>();
            
            // The cursor and limit match the forward flow; only the visiting order differs.
            float maxWidth  = parameters.Padding.X + parameters.Origin.X;
            float localMaxWidth = parameters.Size.Width - parameters.Padding.Width + parameters.Origin.X;

            List<SegmentInfo> segment = new List<SegmentInfo>();
            SegmentInfo segmentHeight = new SegmentInfo();

            for (int c = elementInfos.Count - 1; c >= 0; c--)
            {
                ElementInfo item = elementInfos[c];
                    
                maxWidth += item.Width.PrefferedSize;
                
                // Because of the non-empty check, an element too wide for any row still lands
                // alone in a row.
                if (maxWidth > localMaxWidth && segment.Count > 0)
                {
                    widths.Add(segment);
                    heights.Add(segmentHeight);
                    
                    maxWidth = parameters.Padding.X + parameters.Origin.X;
                    
                    segment = new List<SegmentInfo>();
                    segmentHeight = new SegmentInfo();
                    // Moves back up so the overflowing element is visited again as the first
                    // element of the next row.
                    c++;
                }
                else
                {
                    // Inserting at the front keeps each row's widths in the original list order
                    // even though elements are visited backwards, so the linear pass places them
                    // left to right as listed.
                    segment.Insert(0, item.Width);
                    SegmentInfo.Max(ref segmentHeight, ref item.Height, out segmentHeight);
                    maxWidth += parameters.Spacing.Width;
                }
                
            }

            if (segment.Count > 0)
            {
                widths.Add(segment);
                heights.Add(segmentHeight);
            }

            Evtero.Layouts.Segments.AbstractStrategy linearStrategy =
                Evtero.Layouts.Segments.StrategyCollection.DefaultStrategyCollection[Evtero.Layouts.Segments.StrategyCollection.LinearStrategy];


            Evtero.Layouts.Segments.StrategyParameters segmentParameters = new Evtero.Layouts.Segments.StrategyParameters()
            {
                Origin = parameters.Origin.Y,
                Size = parameters.Size.Height,
                Padding = new Size(parameters.Padding.Y, parameters.Padding.Height),
                Spacing = parameters.Spacing.Height,
                AlignMode = parameters.VAlignMode,
            };
            Evtero.Layouts.Segments.StrategyParameters wParameters = new Evtero.Layouts.Segments.StrategyParameters()
            {
                Origin = parameters.Origin.X,
                Size = parameters.Size.Width,
                Padding = new Size(parameters.Padding.X, parameters.Padding.Width),
                Spacing = parameters.Spacing.Width,
                AlignMode = parameters.HAlignMode,
            };

            // Row 0 is the group holding the last elements, so it gets the first vertical segment.
            Segment[] segments = new Segment[heights.Count];
            linearStrategy.CalculateOverallSegmentInfo(in segmentParameters.Padding, parameters.Spacing.Height,
                heights, out SegmentInfo segmentInfo);
            linearStrategy.CalculateSegments(in segmentParameters, in segmentInfo, heights, segments);
            // Starts at the last element because row 0 holds the tail of the list. Example with
            // elements A, B, C where two fit per row: row 0 is [B, C] and row 1 is [A]. The loop
            // writes C and then B from row 0, and A from row 1.
            int elementIndex = elementInfos.Count - 1;
            
            
            for (int c = 0; c < widths.Count; c++)
            {
                segment = widths[c];
                Segment[] widthSegments = new Segment[segment.Count];
                linearStrategy.CalculateOverallSegmentInfo(in wParameters.Padding, parameters.Spacing.Width, segment, out SegmentInfo wSegmentInfo);
                linearStrategy.CalculateSegments(in wParameters, wSegmentInfo, segment, widthSegments);

                // Walking d downward pairs the last width in the row with the highest remaining
                // element index.
                for (int d = segment.Count - 1; d >= 0; d--)
                {
                    elements[elementIndex].Position = new Vector2D(widthSegments[d].Position, segments[c].Position);
                    elements[elementIndex--].Size = new SizeF(widthSegments[d].Size, segments[c].Size);
                }
            }
        }
        
    }
    
    
}
