/*
 * Tweens a property of Instance, read and written through an IPropertyHolder<T>, from StartValue
 * to EndValue. Progress is elapsed time over the duration, capped at 1, shaped by TimeFunction
 * (linear by default) and passed to InterpolateFunction. Begin writes StartValue after base.Begin,
 * and End writes EndValue before base.End. With no Holder every write is skipped and Value reads
 * as default(T).
 */
using System;
using System.Collections.Generic;
using Evtero.Components;
using Evtero.Utils;

namespace Evtero.Actions.Interval 
{
    public class InterpolateProperty<T> : AbstractIntervalAction
    {
        public IReflectComponent Instance;
        public IPropertyHolder<T> Holder;
        public Func<float, float> TimeFunction;
        public Func<T, T, float, T> InterpolateFunction;

        public T StartValue;
        public T EndValue;
        
        private static readonly IEqualityComparer<T> Comparer = EqualityComparersFactory.DefaultFactory.GetComparer<T>();

        public InterpolateProperty()
        {
            TimeFunction = Tweeners.Linear.LinearOnUnitIntervalDelegate;
        }

        public override void Begin()
        {
            base.Begin();
            if (Holder != null)
            {
                Holder.Set(Instance, StartValue);
            }
        }

        public override void End()
        {
            if (Holder != null)
            {
                // Written without a comparison, so the property always ends at EndValue.
                Holder.Set(Instance, EndValue);
            }
            
            base.End();
        }

        public T Value
        {
            get
            {
                return Holder != null
                    ? Holder.Get(Instance)
                    : default(T);
            }
            protected set
            {
                if (Holder != null)
                {
                    // Compares against the holder's current value, so a write is skipped when the
                    // property already holds the interpolated value, whoever set it.
                    var current = Holder.Get(Instance);
                    if (!Comparer.Equals(current, value))
                    {
                        Holder.Set(Instance, value);
                    }
                }
            }
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            if (InterpolateFunction != null)
            {
                var progress = elapsedtime / DurationInMilliseconds;
                Value = InterpolateFunction(StartValue, EndValue, TimeFunction(progress < 1.0f ? progress : 1.0f));
            }
            return base.Update(elapsedtime, lastupdatetime);
        }
    }
}
