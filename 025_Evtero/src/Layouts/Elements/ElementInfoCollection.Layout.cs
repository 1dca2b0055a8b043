namespace Evtero.Layouts.Elements
{
    /// <summary>
    /// The computing half of ElementInfoCollection: the overall size of its elements and their
    /// rectangles, worked out by the strategy when something they depend on changed.
    /// </summary>
    public partial class ElementInfoCollection
    {
        private ElementInfo GetElementInfo()
        {
            if ((_dirty & DirtyFlags.ElementInfo) != 0)
            {
                _strategy.CalculateOverallElementInfo(in _maxSize, in _padding, in _spacing, _elementInfos, out _elementInfo);
                _dirty &= ~DirtyFlags.ElementInfo;
            }
            return _elementInfo;
        }

        /// <summary>
        /// Each element's position (from the collection's origin) and size within Size.
        /// </summary>
        public Element[] Elements
        {
            get
            {
                if ((_dirty & DirtyFlags.Element) != 0)
                {
                    ElementInfo elementInfo = GetElementInfo();
                    if (_elements.Length < _elementInfos.Count)
                        _elements = new Element[_elementInfos.Count];
                    var parameters = new StrategyParameters
                    {
                        Origin = Vector2D.Zero,
                        Padding = _padding,
                        Spacing = _spacing,
                        Size = _size,
                        HAlignMode = _hAlignMode,
                        VAlignMode = _vAlignMode,
                    };
                    _strategy.CalculateElements(in parameters, in elementInfo, _elementInfos, _elements);
                    _dirty &= ~DirtyFlags.Element;
                }
                return _elements;
            }
        }
    }
}
