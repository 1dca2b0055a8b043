/*
 * Lays elements out left to right in rows that wrap when the next element would not fit.
 * CalculateOverallElementInfo groups elements by preferred width against the maximum size. It
 * reports the widest row as the width and the summed row heights as the height, both plus padding.
 * CalculateElements repeats the wrapping against the actual size, hands the row heights and each
 * row's widths to the shared linear segment strategy, and combines both results into element
 * positions and sizes in input order.
 */
using System.Collections.Generic;

namespace Evtero.Layouts.Elements
{
    public class HorizontalFlowStrategy : AbstractStrategy
    {
        public HorizontalFlowStrategy() : base(0)
        {
        }

        public override void CalculateOverallElementInfo(in Size maxSize, in Rectangle padding, in Size spacing, IReadOnlyList<ElementInfo> elementInfos, out ElementInfo result)
        {
            Evtero.Layouts.Segments.SegmentInfo width  = Evtero.Layouts.Segments.SegmentInfo.Empty;
            Evtero.Layouts.Segments.SegmentInfo height = Evtero.Layouts.Segments.SegmentInfo.Empty;
            
            if (elementInfos.Count > 0)
            {
                int maxWidth = maxSize.Width - padding.X - padding.Width;

                // The first element always opens the first row, so the loop starts at index 1.
                Evtero.Layouts.Segments.SegmentInfo sectionWidth  = elementInfos[0].Width;
                Evtero.Layouts.Segments.SegmentInfo sectionHeight = elementInfos[0].Height;
            
                for (int c = 1; c < elementInfos.Count; c++)
                {
                    ElementInfo ei = elementInfos[c];
                    // Breaks when the row so far, plus this element and one spacing, exceeds the
                    // room. Example with room 100, spacing 10 and preferred widths 40, 40, 40: the
                    // second element gives 40+40+10 = 90 and joins the row; the third gives
                    // 90+40+10 = 140 and starts a new row.
                    if (sectionWidth.PrefferedSize + ei.Width.PrefferedSize + spacing.Width > maxWidth)
                    {
                        // A closed row's width only counts through Max, while its height is added
                        // along with one vertical spacing so that rows stack.
                        Evtero.Layouts.Segments.SegmentInfo.Max(ref width, ref sectionWidth, out width);
                    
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
                        // A row's minimum width is its largest single minimum, not the sum of its
                        // elements' minimums.
                        if (ei.Width.MinimumSize > sectionWidth.MinimumSize) sectionWidth.MinimumSize = ei.Width.MinimumSize;
                        // Spacing is added once per joined element, so a row's preferred width
                        // equals its elements plus one spacing per gap, as in the 90 above.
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
            
            // An axis with no free-space share gets 1. This includes an empty list, whose result
            // is otherwise all zero.
            if (width.FreeSpacePart == 0) width.FreeSpacePart = 1;
            if (height.FreeSpacePart == 0) height.FreeSpacePart = 1;
            
            result.Width  = width;
            result.Height = height;
        }

        public override void CalculateElements(in StrategyParameters parameters, in ElementInfo ei, IReadOnlyList<ElementInfo> elementInfos, Element[] elements)
        {
            List<List<Evtero.Layouts.Segments.SegmentInfo>> widths  = new List<List<Evtero.Layouts.Segments.SegmentInfo>>();
            List<Evtero.Layouts.Segments.SegmentInfo>       heights = new List<Evtero.Layouts.Segments.SegmentInfo>();
            
            // The running cursor starts at the left padding past the origin and grows by each
            // preferred width plus spacing. Example: origin 0, padding 5 on both sides and width
            // 100 give a limit of 95. Widths 40, 40 with spacing 10 put the cursor at 45, then at
            // 95, which still fits; a third 40 reaches 145 and wraps.
            float maxWidth  = parameters.Padding.X + parameters.Origin.X;
            float localMaxWidth = parameters.Size.Width - parameters.Padding.Width + parameters.Origin.X;

            List<Evtero.Layouts.Segments.SegmentInfo> segment = new List<Evtero.Layouts.Segments.SegmentInfo>();
            Evtero.Layouts.Segments.SegmentInfo segmentHeight = new Evtero.Layouts.Segments.SegmentInfo();

            for (int c = 0; c < elementInfos.Count; c++)
            {
                ElementInfo item = elementInfos[c];
                    
                maxWidth += item.Width.PrefferedSize;
                
                // The non-empty check lets an element wider than the limit sit alone in a row
                // instead of wrapping forever.
                if (maxWidth > localMaxWidth && segment.Count > 0)
                {
                    widths.Add(segment);
                    heights.Add(segmentHeight);
                    
                    maxWidth = parameters.Padding.X + parameters.Origin.X;
                    
                    segment = new List<Evtero.Layouts.Segments.SegmentInfo>();
                    segmentHeight = new Evtero.Layouts.Segments.SegmentInfo();
                    // Steps back so the element that overflowed is processed again as the first
                    // element of the new row.
                    c--;
                }
                else
                {
                    segment.Add(item.Width);
                            
                    Evtero.Layouts.Segments.SegmentInfo.Max(ref segmentHeight, ref item.Height, out segmentHeight);
                    
                    maxWidth += parameters.Spacing.Width;
                }
                
            }
            

            // The last row has no overflow to close it, so it is added here; an empty list leaves
            // no rows.
            if (segment.Count > 0)
            {
                widths.Add(segment);
                heights.Add(segmentHeight);
            }

            
            
            Evtero.Layouts.Segments.AbstractStrategy linearStrategy = Evtero.Layouts.Segments.StrategyCollection.DefaultStrategyCollection[Evtero.Layouts.Segments.StrategyCollection.LinearStrategy];


            // Vertical pass: each row is one segment, whose height requirement is that of its
            // tallest element.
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

            Evtero.Layouts.Segments.Segment[] segments = new Evtero.Layouts.Segments.Segment[heights.Count];
            linearStrategy.CalculateOverallSegmentInfo(in segmentParameters.Padding, parameters.Spacing.Height,
                heights, out Evtero.Layouts.Segments.SegmentInfo segmentInfo);
            linearStrategy.CalculateSegments(in segmentParameters, segmentInfo, heights, segments);
            // Rows hold consecutive elements in input order, so one running index matches each
            // placed width back to its element. elements must have at least as many entries as
            // elementInfos.
            int elementIndex = 0;
            
            
            for (int c = 0; c < widths.Count; c++)
            {
                segment = widths[c];
                Evtero.Layouts.Segments.Segment[] widthSegments = new Evtero.Layouts.Segments.Segment[segment.Count];
                linearStrategy.CalculateOverallSegmentInfo(in wParameters.Padding, parameters.Spacing.Width, segment, out Evtero.Layouts.Segments.SegmentInfo wSegmentInfo);
                linearStrategy.CalculateSegments(in wParameters, wSegmentInfo, segment, widthSegments);

                for (int d = 0; d < segment.Count; d++)
                {
                    // X and width come from the row's own layout, while Y and height come from the
                    // row segment, so every element in a row gets the full row height.
                    elements[elementIndex].Position = new Vector2D(widthSegments[d].Position, segments[c].Position);
                    elements[elementIndex++].Size = new SizeF(widthSegments[d].Size, segments[c].Size);
                }
            }
        }
        
    }
}
