/*
 * Tweens a value of type T from StartValue to EndValue over DurationInMilliseconds and reports it
 * through the ValueChange event. Begin runs the base first, then sets StartValue and notifies.
 * Each Update divides elapsed time by the duration, caps it at 1, shapes it with TimeFunction
 * (linear unless replaced) and feeds it to InterpolateFunction. End sets EndValue and notifies
 * before the base ends, and the With methods return the same instance so setup can be chained.
 */
using System;
using System.Collections.Generic;
using Evtero.Utils;

namespace Evtero.Actions.Interval 
{
    public class InterpolateIntervalAction<T> : AbstractIntervalAction
    {
        public event Action<T> ValueChange;
        
        private T _value;
        
        public Func<float, float> TimeFunction;
        public Func<T, T, float, T> InterpolateFunction;

        public T StartValue;
        public T EndValue;
        
        /// <summary>
        /// One comparer per T, shared by all instances; the Value setter uses it to skip
        /// notifications when the interpolated value has not changed.
        /// </summary>
        private static readonly IEqualityComparer<T> Comparer = EqualityComparersFactory.DefaultFactory.GetComparer<T>();

        public InterpolateIntervalAction()
        {
            TimeFunction = Tweeners.Linear.LinearOnUnitIntervalDelegate;
        }
        
        public override void Begin()
        {
            base.Begin();
            
            _value = StartValue;
            
            if (ValueChange != null)
                ValueChange(_value);
        }

        public override void End()
        {
            // Begin and End write the field directly rather than through Value, so the start and
            // final values are always reported, even when they equal the previous value.
            _value = EndValue;
            
            if (ValueChange != null)
                ValueChange(_value);
            
            base.End();
        }

        public InterpolateIntervalAction<T> WithParameters(float duration, T start, T end, Func<T, T, float, T> intFunc)
        {
            DurationInMilliseconds = duration;
            StartValue = start;
            EndValue = end;
            InterpolateFunction = intFunc;
            return this;
        }

        public InterpolateIntervalAction<T> WithParameters(float duration, T start, T end, Func<T, T, float, T> intFunc, Action<T> action)
        {
            DurationInMilliseconds = duration;
            StartValue = start;
            EndValue = end;
            // Adds to the event rather than replacing it, so passing the same handler here or to
            // WithAction twice subscribes it twice.
            ValueChange += action;
            InterpolateFunction = intFunc;
            return this;
        }

        public InterpolateIntervalAction<T> WithValues(T start, T end)
        {
            StartValue = start;
            EndValue = end;
            return this;
        }

        public InterpolateIntervalAction<T> WithTimeFunction(Func<float, float> func)
        {
            TimeFunction = func;
            return this;
        }

        public InterpolateIntervalAction<T> WithInterpolateFunction(Func<T, T, float, T> func)
        {
            InterpolateFunction = func;
            return this;
        }

        public InterpolateIntervalAction<T> WithAction(Action<T> action)
        {
            ValueChange += action;
            return this;
        }

        public T Value
        {
            get => _value;
            protected set
            {
                if (Comparer.Equals(_value, value)) return;
                
                _value = value;

                if (ValueChange != null)
                    ValueChange(_value);
            }
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            if (InterpolateFunction != null)
            {
                // Example: a 500 ms action at 250 ms elapsed gives 0.5, and at 600 ms gives 1.2,
                // which is capped to 1. A zero duration gives infinity or NaN, and both fail the <
                // 1 test, so they also become 1.
                var progress = elapsedtime / DurationInMilliseconds;
                Value = InterpolateFunction(StartValue, EndValue, TimeFunction(progress < 1.0f ? progress : 1.0f));
            }
            return base.Update(elapsedtime, lastupdatetime);
        }
    }
}
