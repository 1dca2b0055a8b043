/*
 * Animates a progress bar's numeric value linearly from a start value to an end value over a
 * duration, through the same AnimatePropertyAction<float> hooks used for other property
 * animations.
 */
using System.Collections.Generic;
using Evtero.Actions.Interval;
using Evtero.Scene.V3.Widgets;

namespace Evtero.Ext.Actions
{
    public class AnimateProgressBarValueActionV3 : AnimatePropertyAction<float>
    {
        private readonly ProgressBarNode _bar;

        public AnimateProgressBarValueActionV3(ProgressBarNode bar, float end, int duration)
            : this(bar, bar.Numeric.Value, end, duration) { }

        public AnimateProgressBarValueActionV3(ProgressBarNode bar, float start, float end, int duration)
        {
            _bar = bar;
            StartValue = start;
            EndValue = end;
            Delta = EndValue - StartValue;
            IsDecrementing = Delta < 0;
            DurationInMilliseconds = duration;
        }

        protected override float GetNewValue(float elapsedtime)
        {
            // Linear progress: with start 0, end 100 and 1000 ms, an elapsed time of 300 ms gives
            // 0 + 100 * 300 / 1000 = 30.
            return StartValue + Delta * elapsedtime / DurationInMilliseconds;
        }

        protected override int Compare(float v1, float v2)
        {
            return Comparer<float>.Default.Compare(v1, v2);
        }
        
        protected override void SetValue(float value)
        {
            _bar.Numeric.Value = value;
        }
    }
}
