/*
 * Interval actions that hold a discrete value for their duration. DiscreteIntervalAction keeps the
 * value itself: it raises ValueChange with the start value on every Begin, and afterwards only
 * when the protected setter gets a value its comparer deems different. DiscreteProperty instead
 * reads and writes the value through a property holder on a component instance. It writes the
 * start value on Begin and skips writing values equal to the current one.
 */
using System;
using System.Collections.Generic;
using Evtero.Utils;

namespace Evtero.Actions.Interval
{
    public class DiscreteIntervalAction<T> : AbstractIntervalAction
    {

        /// <summary>
        /// One comparer per type argument, taken from the shared factory and used to suppress
        /// notifications for unchanged values.
        /// </summary>
        private readonly static IEqualityComparer<T> Comparer = EqualityComparersFactory.DefaultFactory.GetComparer<T>();

        public event Action<T> ValueChange;

	    public override void Begin()
        {
            base.Begin();
            _val = StartValue;
            // Raised on every Begin even when the start value equals the previous value, so
            // listeners always receive the starting value.
            if (ValueChange != null)
            {
                ValueChange(_val);
            }
        }

        public DiscreteIntervalAction<T> WithParameters(float duration, T value)
        {
            // The duration is in milliseconds, and both builder methods return this so calls can
            // be chained.
            DurationInMilliseconds = duration;
            StartValue = value;
            return this;
        }

        public DiscreteIntervalAction<T> WithValue(T start)
        {
            StartValue = start;
            return this;
        }

        // ReSharper disable once MemberCanBeProtected.Global
        public T Value
        {
            get
            {
                return _val;
            }
            protected set
            {
                if(!Comparer.Equals(_val, value))
                {
                    _val = value;
                    if (ValueChange != null)
                    {
                        ValueChange(_val);
                    }
                }
            }

        }


        private T _val;
        public T StartValue;

    };

    public class DiscreteProperty<T> : AbstractIntervalAction
    {

        private readonly static IEqualityComparer<T> Comparer = EqualityComparersFactory.DefaultFactory.GetComparer<T>();

        public override void Begin()
        {
            base.Begin();
            if (Holder != null)
            {
                Holder.Set(Instance, StartValue);
            }
        }

        // ReSharper disable once MemberCanBeProtected.Global
        public T Value
        {
            get
            {
                if (Holder != null)
                {
                    return Holder.Get(Instance);
                }
                // Without a holder, reads yield the type's default and the setter does nothing.
                return default(T);
            }
            protected set
            {
                if (Holder != null)
                {
                    var oldvalue = Holder.Get(Instance);
                
                    if (!Comparer.Equals(oldvalue, value))
                    {
                        Holder.Set(Instance, value);                    
                    }
                }
            }

        }       

        public Evtero.Components.IReflectComponent Instance;
        public Evtero.Components.IPropertyHolder<T> Holder;
        
        public T StartValue;    
    };
}
