/*
 * Keeps the one-axis size requirements for a run of segments, along with padding, spacing,
 * alignment, size and maximum size. Two dirty bits record whether the overall requirement or the
 * segment placement is stale. List edits and padding, spacing or strategy changes mark both;
 * alignment, size and maximum size mark only placement. The out overload of GetOverallSegmentInfo
 * clamps the preferred total to MaxSize each time it is read.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Evtero.Layouts.Segments
{
    public partial class SegmentInfoCollection
    {
        /// <summary>
        /// SegmentInfo marks the combined requirement as stale, Segment the computed positions and
        /// sizes.
        /// </summary>
        [Flags]
        private enum DirtyFlags
        {
            SegmentInfo = 1,
            Segment = 2,
            All = SegmentInfo | Segment
        }
        
        private readonly List<SegmentInfo> _segmentInfos;
        private AbstractStrategy _strategy;
        
        
        private SegmentInfo _segmentInfo;

        private Segment[] _segments;

        private SegmentAlignMode _alignMode;
        private float _size;
        private int _maxSize;
        private Size _padding;
        private int _spacing;
        private DirtyFlags _dirty;

        public SegmentInfoCollection(int capacity, AbstractStrategy strategy)
        {
            // Unbounded by default, so no clamp applies until MaxSize is set.
            _maxSize = Int32.MaxValue;
            _strategy = strategy;
            _segmentInfos = new List<SegmentInfo>(capacity);
            _segments = new Segment[capacity];
            _dirty = DirtyFlags.All;
        }


        public Size Padding
        {
            get { return _padding; }
            set
            {
                // Marks both parts dirty on every assignment, even when the value is unchanged.
                _padding = value;
                _dirty |= DirtyFlags.All;
            }
        }
        public int Spacing
        {
            get { return _spacing; }
            set
            {
                _spacing = value;
                _dirty |= DirtyFlags.All;
            }
        }
        public SegmentAlignMode AlignMode
        {
            get { return _alignMode; }
            set
            {
                _alignMode = value;
                _dirty |= DirtyFlags.Segment;
            }
        }
        
        public AbstractStrategy Strategy
        {
            get { return _strategy; }
            set
            {
                _strategy = value;
                _dirty |= DirtyFlags.All;
            }
        }

        public float Size
        {
            get => _size;
            set
            {
                // Uses an exact float comparison; assigning the same value keeps the placement
                // valid.
                if (_size != value)
                {
                    _size = value;
                    _dirty |= DirtyFlags.Segment;
                }
            }
        }

        public int MaxSize
        {
            get => _maxSize;
            set
            {
                // Marks only placement as stale, unlike the element collection's MaxSize, which
                // marks both parts.
                if (_maxSize != value)
                {
                    _maxSize = value;
                    _dirty |= DirtyFlags.Segment;
                }
            }
        }

        public int Count
        {
            get { return _segmentInfos.Count; }
        }

        public void Add(SegmentInfo info)
        {
            // Raises preferred to the minimum when it is below it, e.g. minimum 30 and preferred
            // 12.5 stores 30; Insert and Set do the same.
            info.PrefferedSize = Math.Max(info.MinimumSize, info.PrefferedSize);
            _segmentInfos.Add(info);
            _dirty = DirtyFlags.All;
        }

        public void Insert(int index, SegmentInfo info)
        {
            info.PrefferedSize = Math.Max(info.MinimumSize, info.PrefferedSize);
            _segmentInfos.Insert(index, info);
            _dirty = DirtyFlags.All;
        }

        public void RemoveAt(int index)
        {
            _segmentInfos.RemoveAt(index);
            _dirty = DirtyFlags.All;
        }

        public void Set(int index, SegmentInfo info)
        {
            info.PrefferedSize = Math.Max(info.MinimumSize, info.PrefferedSize);
            SegmentInfo p = _segmentInfos[index];

            // Compared after normalizing, so an equivalent entry leaves the caches valid.
            if (!SegmentInfo.Equals(info, p))
            {
                _segmentInfos[index] = info;
                _dirty = DirtyFlags.All;
            }
        }

        public void Clear()
        {
            _segmentInfos.Clear();
            _dirty = DirtyFlags.All;
        }

        public void GetOverallSegmentInfo(out SegmentInfo segmentInfo)
        {
            segmentInfo = GetOverallSegmentInfo();

            // Only the preferred size is clamped, e.g. 1200 with MaxSize 800 returns 800; the
            // minimum is left as is.
            if (segmentInfo.PrefferedSize > _maxSize)
            {
                segmentInfo.PrefferedSize = _maxSize;
            }
        }
    }
}
