using System;
using Evtero.Utils;

namespace Evtero.Scene.V3.Widgets
{
    /// <summary>
    /// The numbers of a scroll bar: where the content is (ContentPosition) and how much of it a
    /// page shows, turned by the bar strategy into the thumb's position and length on the track
    /// (Value). ValueChange reports each new thumb position, thumb length and track length.
    /// MinDefaultVirtualPageSize and VirtualContentSize are the configured thumb and track sizes
    /// (the defaults leave them to the node's and its parent's sizes).
    /// </summary>
    public class NumericBar
    {
        public const int DefaultMinVirtualPageSize = 20;

        private AbstractBarStrategy _strategy;
        private BarParameters _parameters;
        private BarResult _value;

        public event Action<float, int, int> ValueChange;

        public NumericBar(AbstractBarStrategy strategy)
        {
            _strategy = strategy;
            MinDefaultVirtualPageSize = DefaultMinVirtualPageSize;
            _parameters.MinDefaultVirtPageSize = DefaultMinVirtualPageSize;
        }

        public AbstractBarStrategy Strategy
        {
            get => _strategy;
            set
            {
                _strategy = value;
                Recalculate();
            }
        }

        public int MinDefaultVirtualPageSize { get; set; }

        public int VirtualContentSize { get; set; }

        public BarResult Value => _value;

        public float ContentPosition
        {
            get => _parameters.Position;
            set
            {
                _parameters.Position = value;
                Recalculate();
            }
        }

        public int PageSize
        {
            get => _parameters.PageSize;
            set
            {
                _parameters.PageSize = value;
                Recalculate();
            }
        }

        public int ContentSize
        {
            get => _parameters.ContentSize;
            set
            {
                _parameters.ContentSize = value;
                Recalculate();
            }
        }

        public void SetContentParameters(float position, int pageSize, int contentSize)
        {
            _parameters.Position = position;
            _parameters.PageSize = pageSize;
            _parameters.ContentSize = contentSize;
            Recalculate();
        }

        /// <summary>
        /// The thumb's smallest length and the track's length, in the bar's own units.
        /// </summary>
        public void SetVirtualContentParameters(int minVirtualPageSize, int virtualContentSize)
        {
            _parameters.MinDefaultVirtPageSize = minVirtualPageSize;
            _parameters.VirtContentSize = virtualContentSize;
            Recalculate();
        }

        public bool HasScrollingContent() => _parameters.ContentSize > _parameters.PageSize;

        /// <summary>
        /// The content position for a thumb position: the thumb's range on the track maps linearly
        /// onto the content's scroll range; a thumb outside its range is held at the end.
        /// </summary>
        public float CalculatePosition(float virtualPosition)
        {
            float virtualRange = _parameters.VirtContentSize - _value.VirtPageSize;
            float range = _parameters.ContentSize - _parameters.PageSize;
            if (virtualRange <= 0f || range <= 0f)
                return 0f;
            return MathHelper.Clamp(virtualPosition, 0f, virtualRange) * range / virtualRange;
        }

        private void Recalculate()
        {
            if (_strategy == null)
                return;
            _strategy.Calculate(ref _parameters, ref _value);
            ValueChange?.Invoke(_value.VirtPos, _value.VirtPageSize, _parameters.VirtContentSize);
        }
    }
}
