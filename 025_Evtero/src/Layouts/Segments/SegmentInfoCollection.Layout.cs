namespace Evtero.Layouts.Segments
{
    /// <summary>
    /// The computing half of SegmentInfoCollection: the overall size of its segments and their
    /// positions, worked out by the strategy when something they depend on changed.
    /// </summary>
    public partial class SegmentInfoCollection
    {
        private SegmentInfo GetOverallSegmentInfo()
        {
            if ((_dirty & DirtyFlags.SegmentInfo) != 0)
            {
                _strategy.CalculateOverallSegmentInfo(in _padding, _spacing, _segmentInfos, out _segmentInfo);
                _dirty &= ~DirtyFlags.SegmentInfo;
            }
            return _segmentInfo;
        }

        /// <summary>
        /// Each segment's position (from the collection's origin) and length within Size.
        /// </summary>
        public Segment[] Segments
        {
            get
            {
                if ((_dirty & DirtyFlags.Segment) != 0)
                {
                    SegmentInfo segmentInfo = GetOverallSegmentInfo();
                    if (_segments.Length < _segmentInfos.Count)
                        _segments = new Segment[_segmentInfos.Count];
                    var parameters = new StrategyParameters
                    {
                        Origin = 0f,
                        Padding = _padding,
                        Spacing = _spacing,
                        Size = _size,
                        AlignMode = _alignMode,
                    };
                    _strategy.CalculateSegments(in parameters, in segmentInfo, _segmentInfos, _segments);
                    _dirty &= ~DirtyFlags.Segment;
                }
                return _segments;
            }
        }
    }
}
