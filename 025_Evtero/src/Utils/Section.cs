/*
 * Stores a size and resize mode for each element of a line, with padding before and after, and
 * converts between element indexes and offsets by summing sizes from the start. Count, Insert and
 * Remove keep _count equal to the list length. The setters grow the list with default entries when
 * given an index past the end. Lookups out of range return Fixed, 0 or -1 instead of throwing, and
 * Element, Offset and Length walk the list linearly.
 */
using System.Collections.Generic;

namespace Evtero.Utils
{
    public struct SizeInfo
    {
        public int Size;
        public ResizeMode ResizeMode;
        
        public SizeInfo(int size, ResizeMode mode)
        {
            Size = size;
            ResizeMode = mode;
        }
    }

    public class Section
    {
        private readonly List<SizeInfo> _elementsSizes;
        private int _count;
        /// <summary>
        /// _defaultSize stays 0 until DefaultSize gets a positive value, so entries added before
        /// that have size 0.
        /// </summary>
        private int _defaultSize;

        public int PaddingStart;
        public int PaddingEnd;
        public ResizeMode DefaultResizeMode;

        public Section()
        {
            _count = 0;
            _elementsSizes = new List<SizeInfo>();
        }

        /// <summary>
        /// Resets _count and drops the stored sizes, so later growth starts from defaults.
        /// </summary>
        public void Clear()
        {
            _count = 0;
            _elementsSizes.Clear();
        }

        public ResizeMode GetResizeMode(int element)
        {
            var result = ResizeMode.Fixed;

            if (element >= 0 && element < _count)
            {
                result = _elementsSizes[element].ResizeMode;
            }
            return result;
        }

        public void SetResizeMode(int element, ResizeMode mode)
        {
            if (element >= 0)
            {
                if (element >= _count)
                {
                    // Growing through Count fills the gap with default entries before the target
                    // entry is overwritten.
                    Count = element + 1;
                }

                // The List indexer returns a copy of the struct, so a new SizeInfo is written that
                // keeps the other field.
                _elementsSizes[element] = new SizeInfo(_elementsSizes[element].Size, mode);
            }
        }

        public int Count
        {
            get => _count;

            set
            {
                // A negative count is ignored. Shrinking drops the stored entries past the new
                // end, and growing appends defaults.
                if (value < 0) return;
                _count = value;
                if (_count > _elementsSizes.Count)
                {
                    for (var i = _count - _elementsSizes.Count; i > 0; i--)
                    {
                        _elementsSizes.Add(new SizeInfo(_defaultSize, DefaultResizeMode));
                    }
                }
                else if (_count < _elementsSizes.Count)
                {
                    _elementsSizes.RemoveRange(_count, _elementsSizes.Count - _count);
                }
            }
        }

        public void Reset()
        {
            // The count is kept, and every entry is reset to the current default size and mode.
            for (var i = 0; i < _count; i++)
            {
                _elementsSizes[i] = new SizeInfo(_defaultSize, DefaultResizeMode);
            }
        }

        public void Insert(int element, int elementsCount)
        {
            // element equal to _count appends at the end. An elementsCount of zero or less inserts
            // nothing.
            if (element >= 0 && element <= _count)
            {
                for (var i = 0; i < elementsCount; i++)
                {
                    var sizeInfo = new SizeInfo(_defaultSize, DefaultResizeMode);
                    _elementsSizes.Insert(element + i, sizeInfo);
                    _count++;
                }
            }
        }

        public void Remove(int element, int elementsCount)
        {
            if (element >= 0 && element < _count)
            {
                // The removal is cut to the end of the list. Example: with count 5, Remove(3, 10)
                // removes 2 entries.
                if (element + elementsCount > _count)
                {
                    elementsCount = _count - element;
                }

                _elementsSizes.RemoveRange(element, elementsCount);
                _count -= elementsCount;
            }
        }

        public int GetSize(int element)
        {
            var size = 0;

            if (element >= 0 && element < _count)
            {
                size = _elementsSizes[element].Size;
            }
            return size;
        }

        public void SetSize(int element, int size)
        {
            if (element >= 0)
            {
                if (element >= _count)
                {
                    Count = element + 1;
                }

                _elementsSizes[element] = new SizeInfo(size, _elementsSizes[element].ResizeMode);
            }
        }

        public int DefaultSize
        {
            get => _defaultSize;
            set
            {
                if (value > 0)
                {
                    _defaultSize = value;
                }
            }
        }

        public int Element(int offset)
        {
            var elementOffset = offset - PaddingStart;
            if (elementOffset < 0 || _count < 1)
            {
                return -1;
            }

            int start = 0, end;
            for (var i = 0; i < _count; i++)
            {
                end = start + _elementsSizes[i].Size;
                // Both ends are inclusive, so an offset on a border returns the earlier element.
                // Example: sizes 10 and 20 with PaddingStart 5 map offset 15 to element 0 and
                // offset 16 to element 1.
                if (start <= elementOffset && end >= elementOffset)
                {
                    return i;
                }
                start = end;
            }

            // An offset past the last element returns _count, one past the end.
            return _count;
        }

        public int Offset(int element)
        {
            var elementOffset = -1;
            if (element >= 0 && element < _count)
            {
                var offset = 0;
                for (var i = 0; i < element; i++)
                {
                    var sizeInfo = _elementsSizes[i];
                    offset += sizeInfo.Size;
                }
                elementOffset = offset;
            }
            // An out-of-range element gives PaddingStart - 1.
            return PaddingStart + elementOffset;
        }

        public int Length()
        {
            var length = 0;
            for (var i = 0; i < _count; i++)
            {
                var sizeInfo = _elementsSizes[i];
                length += sizeInfo.Size;
            }
            return PaddingStart + length + PaddingEnd;
        }
    }
}
