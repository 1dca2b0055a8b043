/*
 * Numeric holds a value with min and max bounds, keeps min <= value <= max on every set, and
 * raises ValueChange with all three values after each change. Scale maps the value linearly into
 * another range. Sampler adds up the elapsed ticks passed to each call and, once a measure
 * interval has passed, reports how many samples would fit in one configured interval.
 */
using System;

// ReSharper disable CompareOfFloatsByEqualityOperator

namespace Evtero.Utils
{
    public class Numeric
    {
        private float _minValue;
        private float _maxValue;
        private float _value;

        public event Action<float, float, float> ValueChange;

        public void SetValues(float minValue, float value, float maxValue)
        {
            // The bounds widen to include the value instead of clamping it, so SetValues(10, 5,
            // 20) stores min 5.
            if (minValue > value)
            {
                minValue = value;
            }
            if (maxValue < value)
            {
                maxValue = value;
            }

            _minValue = minValue;
            _value = value;
            _maxValue = maxValue;

            Update();
        }

        public float Min
        {
            get => _minValue;
            set
            {
                // A new min above the current value is lowered to it, so changing a bound never
                // moves the value.
                if (value > _value)
                {
                    value = _value;
                }
                _minValue = value;
                Update();
            }
        }

        public float Max
        {
            get => _maxValue;
            set
            {
                if (value < _value)
                {
                    value = _value;
                }
                _maxValue = value;
                Update();
            }
        }

        public float Value
        {
            get => _value;
            set
            {
                if (value < _minValue)
                {
                    value = _minValue;
                }

                if (value > _maxValue)
                {
                    value = _maxValue;
                }

                _value = value;
                // The event fires even when the stored value did not change.
                Update();
            }
        }

        public float Scale(float minValue, float maxValue)
        {
            var progress = 0f;

            // A zero-width range gives progress 0, which returns minValue. Example: 15 in 10..20
            // scaled to 0..100 gives 50.
            if (_maxValue - _minValue != 0f)
            {
                progress = (_value - _minValue) / (_maxValue - _minValue);
            }
            return (maxValue - minValue) * progress + minValue;
        }

        private void Update()
        {
            ValueChange?.Invoke(_minValue, _value, _maxValue);
        }
    }

    public class Sampler
    {
        private readonly long _intervalInTicks;
        private int _measuredSamples;
        private long _measuredTicks;
        private float _samplesPerInterval;
        public long MeasureIntervalInTicks;

        public Sampler(long intervalInTicks)
        {
            MeasureIntervalInTicks = 100 * TimeSpan.TicksPerMillisecond;
            _intervalInTicks = intervalInTicks;
        }

        public float SamplesPerInterval => _samplesPerInterval;

        public bool Sample(long ticks)
        {
            _measuredSamples++;
            _measuredTicks += ticks;
            if (_measuredTicks < MeasureIntervalInTicks)
                return false;

            // Example: a 1 s interval of 10,000,000 ticks and 30 samples over 1,000,000 ticks give
            // 300 samples per interval.
            var samplePerTick = (double)(_measuredSamples * _intervalInTicks);
            // This guards against division by zero when MeasureIntervalInTicks is zero or
            // negative.
            if (_measuredTicks != 0)
                samplePerTick /= _measuredTicks;

            _measuredTicks = 0;
            _measuredSamples = 0;
            _samplesPerInterval = (float)samplePerTick;
            return true;
        }
    }
}
