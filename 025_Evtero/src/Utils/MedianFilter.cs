/*
 * Smooths 2D samples over a sliding window. It keeps the latest N values, sorts X and Y
 * separately, and averages the middle share given as a percentage, dropping extremes at both ends.
 * GetValue returns false until the window is full.
 */
using System;
using System.Collections.Generic;

// ReSharper disable SuggestBaseTypeForParameter
// ReSharper disable PossibleLossOfFraction

namespace Evtero.Utils
{
    public class MedianFilter
    {
        private readonly int _filterWindowSize;
        private readonly Queue<Vector2D> _values;
        private readonly int _count, _index;
        private readonly float _inverseCount;
        private readonly float[] _valuesArrayX, _valuesArrayY;

        public MedianFilter(int filterWindowSize, int percentageValuesForAveraging)
        {
            // The mask clears the lowest bit and +1 makes the size odd, so 10 and 11 both become
            // 11.
            _filterWindowSize = (filterWindowSize & 0xFFFFFFE) + 1;
            // Example: window 11 at 50% gives _count 5 and _index 3, which averages sorted
            // positions 3 through 7.
            _count = _filterWindowSize * percentageValuesForAveraging / 100;
            _index = (_filterWindowSize - _count) >> 1;
            _inverseCount = 1f / _count;
            _values = new Queue<Vector2D>(_filterWindowSize);
            _valuesArrayX = new float[_filterWindowSize];
            _valuesArrayY = new float[_filterWindowSize];
        }

        public void Reset()
        {
            _values.Clear();
        }

        public void AddValue(Vector2D value)
        {
            // Once the window is full, the oldest sample is dropped so the queue never exceeds the
            // window size.
            if (_values.Count == _filterWindowSize)
            {
                _values.Dequeue();
            }
            _values.Enqueue(value);
        }

        public bool GetValue(out Vector2D result)
        {
            result = Vector2D.Zero;
            if (_values.Count == _filterWindowSize)
            {
                var i = 0;
                foreach (var value in _values)
                {
                    _valuesArrayX[i] = value.X;
                    _valuesArrayY[i++] = value.Y;
                }

                // X and Y are sorted independently, so the averaged X and Y need not come from the
                // same samples.
                Array.Sort(_valuesArrayX);
                Array.Sort(_valuesArrayY);
                for (i = _index; i < _count + _index; i++)
                {
                    result.X += _valuesArrayX[i];
                    result.Y += _valuesArrayY[i];
                }
                result.X *= _inverseCount;
                result.Y *= _inverseCount;
                return true;
            }
            return false;
        }
    }
}
