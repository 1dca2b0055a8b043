/*
 * A generic interval action that moves a value from StartValue toward EndValue over
 * DurationInMilliseconds, with concrete forms for progress bars, double and long text labels and
 * transition radii. Each frame Update asks the subclass for the value at the elapsed time and
 * compares it with EndValue in the direction given by IsDecrementing. While it has not passed the
 * end, the value is written and the action finishes once the duration elapses; once it overshoots,
 * the value is clamped to EndValue and the action ends. The text-label forms read their start
 * value in Begin; the others set it in the constructor.
 */
using System;
using System.Collections.Generic;

using Evtero.Actions;
using Evtero.Scene;

using System.Linq;
using Evtero.Ext.Scene.Transition;
using System.Globalization;
using Evtero.Actions.Interval;
using Evtero.Scene.V2.Widgets;
using Evtero.Scene.V2;

namespace Evtero.Ext.Actions
{
    public abstract class AnimatePropertyAction<T> : AbstractIntervalAction
    {
        protected T Delta;

        protected bool IsDecrementing;

        protected bool IsAnimationDone;

        protected abstract T GetNewValue(float elapsedtime);

        public T StartValue { get; protected set; }

        public T EndValue { get; protected set; }

        /// <summary>
        /// Example: start 0, end 100, 1000 ms. At 500 ms the value is 50, it is written and
        /// Finished is false. At 1200 ms the value is 120, which compares above the end, so 100 is
        /// written and the action ends.
        /// </summary>
        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            var newVal = GetNewValue(elapsedtime);
            var compareResult = Compare(newVal, EndValue);

            // && binds tighter than ||, so this means rising and not above the end, or falling and
            // not below it. An exact hit on EndValue stays in this branch and relies on Finished.
            if (!IsDecrementing && compareResult <= 0 || IsDecrementing && compareResult >= 0)
            {
                SetValue(newVal);
                return Finished();
            }

            SetValue(EndValue);
            IsAnimationDone = true;
            // End has finished the action and raised Done, so the step does not report it again.
            End();
            return false;
        }

        /// <summary>
        /// True when the duration is non-negative and ElapsedTime has reached it, or when the clamp
        /// branch has set IsAnimationDone.
        /// </summary>
        private bool Finished()
        {
            return DurationInMilliseconds >= 0 && ElapsedTime >= DurationInMilliseconds || IsAnimationDone;
        }

        protected abstract int Compare(T v1, T v2);

        protected abstract void SetValue(T value);
    }

    public class AnimateProgressBarValueAction : AnimatePropertyAction<float>
    {
        private readonly ProgressBar _bar;

        /// <summary>
        /// The start value is the bar's Numeric.Value at construction, not when the action begins.
        /// </summary>
        public AnimateProgressBarValueAction(ProgressBar bar, float end, float duration)
            : this(bar, bar.Numeric.Value, end, duration)
        {
        }

        public AnimateProgressBarValueAction(ProgressBar bar, float start, float end, float duration)
        {
            _bar = bar;

            StartValue = start;
            EndValue = end;
            Delta = EndValue - StartValue;
            // When start equals end, Delta is 0, so every step yields the start value and the
            // action ends on time alone.
            IsDecrementing = Delta < 0;
            DurationInMilliseconds = duration;
        }

        protected override float GetNewValue(float elapsedtime)
        {
            // Linear: start 20, end 80, 600 ms; at 300 ms the value is 20 + 60 × 300 / 600 = 50.
            var newVal = StartValue + ((Delta * elapsedtime) / DurationInMilliseconds);
            return newVal;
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

    public class AnimateTextLabelDoubleValueAction : AnimatePropertyAction<double>
    {
        private readonly List<TextRendererSceneObject> _textSceneObjects;
        private readonly bool _startFromCurrent;

        public AnimateTextLabelDoubleValueAction(IEnumerable<TextRendererSceneObject> texts, double end, float duration)
        {
            EndValue = end;
            DurationInMilliseconds = duration;
            _textSceneObjects = new List<TextRendererSceneObject>();
            _startFromCurrent = true;

            _textSceneObjects.AddRange(texts);
        }

        public override void Begin()
        {
            if (_startFromCurrent)
            {
                // First throws if no labels were passed.
                var currentLabel = _textSceneObjects.First();

                double currentValue;
                // A failed parse leaves currentValue at 0, so an unreadable label counts from 0.
                // AllowThousands lets text such as "1,234.5" read back as 1234.5.
                double.TryParse(currentLabel.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out currentValue);

                UpdateStartValue(currentValue, EndValue);

                // Direction is set here because the start value is only known at Begin.
                IsDecrementing = currentValue > EndValue;
            }

            base.Begin();
        }

        private void UpdateStartValue(double start, double end)
        {
            StartValue = start;
            EndValue = end;
            Delta = EndValue - StartValue;
        }

        protected override double GetNewValue(float elapsedtime)
        {
            // Rounded to two decimals, the same precision the label shows.
            var newVal = Math.Round(StartValue + (Delta * elapsedtime) / DurationInMilliseconds, 2);
            return newVal;
        }

        protected override int Compare(double v1, double v2)
        {
            return Comparer<double>.Default.Compare(v1, v2);
        }

        protected override void SetValue(double value)
        {
            foreach (var textObject in _textSceneObjects)
            {
                // N2 adds group separators and two decimals, then trailing zeros and a bare dot
                // are trimmed. 1234.5 becomes "1,234.50" and then "1,234.5"; 1200 becomes
                // "1,200.00", then "1,200.", then "1,200".
                textObject.Text = value.ToString("N2", CultureInfo.InvariantCulture).TrimEnd('0').TrimEnd('.');
            }
        }
    }

    public class AnimateTextLabelLongValueAction : AnimatePropertyAction<long>
    {
        private readonly List<TextRendererSceneObject> _textSceneObjects;
        private readonly bool _startFromCurrent;

        public AnimateTextLabelLongValueAction(IEnumerable<TextRendererSceneObject> texts, long end, float duration)
        {
            EndValue = end;
            DurationInMilliseconds = duration;
            _textSceneObjects = new List<TextRendererSceneObject>();
            _startFromCurrent = true;

            _textSceneObjects.AddRange(texts);
        }

        public override void Begin()
        {
            if (_startFromCurrent)
            {
                var currentLabel = _textSceneObjects.First();

                long currentValue;
                // Accepts the separators that SetValue writes, so "1,500" reads back as 1500.
                long.TryParse(currentLabel.Text, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out currentValue);

                UpdateStartValue(currentValue, EndValue);

                IsDecrementing = currentValue > EndValue;
            }

            base.Begin();
        }

        private void UpdateStartValue(long start, long end)
        {
            StartValue = start;
            EndValue = end;
            Delta = EndValue - StartValue;
        }

        protected override long GetNewValue(float elapsedtime)
        {
            // The product is computed in floating point and then truncated by the cast. Start 0,
            // end 1000, 300 ms, at 100 ms: 333.33 becomes 333.
            var newVal = Math.Round(StartValue + (Delta * elapsedtime) / DurationInMilliseconds, 2);
            return (long)newVal;
        }

        protected override int Compare(long v1, long v2)
        {
            return Comparer<long>.Default.Compare(v1, v2);
        }

        protected override void SetValue(long value)
        {
            foreach (var textObject in _textSceneObjects)
            {
                // Whole numbers lose their ".00" through the trims, so 1500 is shown as "1,500".
                textObject.Text = value.ToString("N2", CultureInfo.InvariantCulture).TrimEnd('0').TrimEnd('.');
            }
        }
    }

    public class AnimateTransitionAction : AnimatePropertyAction<float>
    {
        private readonly TransitionSceneObject _transition;

        /// <summary>
        /// Animates the transition's CircleRadius linearly with the same formula as the progress
        /// bar; direction is taken from the sign of toRadius − fromRadius.
        /// </summary>
        public AnimateTransitionAction(TransitionSceneObject transition, float fromRadius, float toRadius, float duration)
        {
            _transition = transition;

            StartValue = fromRadius;
            EndValue = toRadius;
            Delta = EndValue - StartValue;
            IsDecrementing = Delta < 0;
            DurationInMilliseconds = duration;
        }

        protected override float GetNewValue(float elapsedtime)
        {
            var newVal = StartValue + ((Delta*elapsedtime)/DurationInMilliseconds);
            return newVal;
        }

        protected override int Compare(float v1, float v2)
        {
            return Comparer<float>.Default.Compare(v1, v2);
        }

        protected override void SetValue(float value)
        {
            if (_transition != null)
                _transition.CircleRadius = value;
        }
    }
}
