/*
 * Holds the per-element size requirements of a container together with its padding, spacing,
 * alignment, size and maximum size, and uses two dirty bits to track which cached results are
 * stale. List edits, and changes to padding, spacing, strategy or maximum size, invalidate both
 * the overall requirement and element placement. Alignment and size changes invalidate only
 * placement. GetOverallElementInfo reads the overall requirement and clamps its preferred sizes to
 * MaxSize.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Evtero.Layouts.Segments;

namespace Evtero.Layouts.Elements
{
    public partial class ElementInfoCollection
    {
        /// <summary>
        /// ElementInfo marks the cached overall requirement as stale, Element marks the computed
        /// positions and sizes; All is both.
        /// </summary>
        [Flags]
        private enum DirtyFlags
        {
            ElementInfo = 1,
            Element = 2,
            All = ElementInfo | Element
        }

        private readonly List<ElementInfo> _elementInfos;
        private AbstractStrategy _strategy;


        private ElementInfo _elementInfo;

        private Element[] _elements;

        private SegmentAlignMode _hAlignMode;
        private SegmentAlignMode _vAlignMode;
        
        private SizeF _size;
        private Rectangle _padding;
        private Size _spacing;
        private Size _maxSize;
        private DirtyFlags _dirty;

        public ElementInfoCollection(int capacity, AbstractStrategy strategy)
        {
            // Starts unbounded, so GetOverallElementInfo clamps nothing until MaxSize is set.
            _maxSize = new Size(Int32.MaxValue, Int32.MaxValue);
            _strategy = strategy;
            _elementInfos = new List<ElementInfo>(capacity);
            _elements = new Element[capacity];
            _dirty = DirtyFlags.All;
        }


        public Rectangle Padding
        {
            get { return _padding; }
            // Marks both parts dirty on every assignment, even when the value is unchanged, unlike
            // Size and MaxSize.
            set
            {
                _padding = value;
                _dirty |= DirtyFlags.All;
            }
        }
        public Size Spacing
        {
            get { return _spacing; }
            set
            {
                _spacing = value;
                _dirty |= DirtyFlags.All;
            }
        }
        public SegmentAlignMode HAlignMode
        {
            get { return _hAlignMode; }
            // Alignment is not part of the overall requirement, so only placement is invalidated.
            set
            {
                _hAlignMode = value;
                _dirty |= DirtyFlags.Element;
            }
        }
        public SegmentAlignMode VAlignMode
        {
            get { return _vAlignMode; }
            set
            {
                _vAlignMode = value;
                _dirty |= DirtyFlags.Element;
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

        public SizeF Size
        {
            get => _size;
            set
            {
                // Compared before assigning, so setting the same size leaves the cached placement
                // valid.
                if (!SizeF.Equals(ref _size, ref value))
                {
                    _size = value;
                    _dirty |= DirtyFlags.Element;
                }
            }
        }

        public Size MaxSize
        {
            get => _maxSize;
            set
            {
                // Invalidates both parts because the strategy's overall calculation takes a
                // maximum size as input.
                if (!Evtero.Size.Equals(ref _maxSize, ref value))
                {
                    _maxSize = value;
                    _dirty |= DirtyFlags.All;
                }
            }
        }

        public int Count
        {
            get { return _elementInfos.Count; }
        }


        public void Add(ElementInfo info)
        {
            // Raises a preferred size that is below the minimum up to the minimum, e.g. minimum 40
            // and preferred 25 stores preferred 40; Insert and Set apply the same rule.
            info.Width.PrefferedSize = Math.Max(info.Width.MinimumSize, info.Width.PrefferedSize);
            info.Height.PrefferedSize = Math.Max(info.Height.MinimumSize, info.Height.PrefferedSize);
            _elementInfos.Add(info);
            _dirty = DirtyFlags.All;
        }

        public void Insert(int index, ElementInfo info)
        {
            info.Width.PrefferedSize = Math.Max(info.Width.MinimumSize, info.Width.PrefferedSize);
            info.Height.PrefferedSize = Math.Max(info.Height.MinimumSize, info.Height.PrefferedSize);
            _elementInfos.Insert(index, info);
            _dirty = DirtyFlags.All;
        }

        public void RemoveAt(int index)
        {
            _elementInfos.RemoveAt(index);
            _dirty = DirtyFlags.All;
        }

        public void Set(int index, ElementInfo info)
        {
            info.Width.PrefferedSize = Math.Max(info.Width.MinimumSize, info.Width.PrefferedSize);
            info.Height.PrefferedSize = Math.Max(info.Height.MinimumSize, info.Height.PrefferedSize);
            // The indexer throws ArgumentOutOfRangeException for a bad index before anything is
            // changed.
            ElementInfo p = _elementInfos[index];

            // The comparison uses the normalized value, so re-setting an equivalent entry keeps
            // the caches valid.
            if (!ElementInfo.Equals(info, p))
            {
                _elementInfos[index] = info;
                _dirty = DirtyFlags.All;
            }
        }

        public void Clear()
        {
            _elementInfos.Clear();
            _dirty = DirtyFlags.All;
        }

        public void GetOverallElementInfo(out ElementInfo elementInfo)
        {
            elementInfo = GetElementInfo();
            // Only preferred sizes are clamped; minimum sizes pass through even when they are
            // larger than MaxSize. For example, a preferred width of 500 with a MaxSize width of
            // 300 becomes 300.
            if (elementInfo.Width.PrefferedSize > _maxSize.Width)
            {
                elementInfo.Width.PrefferedSize = _maxSize.Width;
            }
            
            if (elementInfo.Height.PrefferedSize > _maxSize.Height)
            {
                elementInfo.Height.PrefferedSize = _maxSize.Height;
            }
        }
    }
}
