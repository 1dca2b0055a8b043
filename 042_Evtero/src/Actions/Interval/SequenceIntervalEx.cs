/*
 * Plays interval actions one after another on a timeline reshaped by TimeFunction. Each Update
 * passes elapsed time over the duration, capped at 1, through the function and scales it back to
 * milliseconds. It then moves the children by the difference from the previous mapped time kept in
 * _currentTime: forward through Advance, or back through StepBackTo when the mapped time fell.
 * Completion is left to base.Update.
 */
using System;
using System.Collections.Generic;
using Evtero.Utils;

namespace Evtero.Actions.Interval 
{
    public class SequenceIntervalEx : AbstractSequenceInterval
    {
        private float _currentTime;
        
        public Func<float, float> TimeFunction;
        
        public SequenceIntervalEx(params AbstractIntervalAction[] actions) : base(actions)
        {
            TimeFunction = Tweeners.Linear.LinearOnUnitIntervalDelegate;
            _currentTime = 0.0f;
        }
        
        public SequenceIntervalEx(IReadOnlyList<AbstractIntervalAction> actions) : this(actions.GetArray())
        {
        }

        public override void Begin()
        {
            base.Begin();
            _currentTime = 0.0f;
        }

        public override void End()
        {
            _currentTime = 1.0f;

            base.End();
        }
        
        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            var progress = elapsedtime / DurationInMilliseconds;
            progress = TimeFunction(progress < 1.0f ? progress : 1.0f);

            var newTime = progress * DurationInMilliseconds;
            // Example: duration 1000 ms, linear function, previous time 300 and elapsed 400 give
            // newTime 400 and dt 100, so Advance(400, 100) is called.
            var dt = newTime - _currentTime;

            _currentTime = newTime;

            if (dt >= 0.0f)
                Advance(newTime, dt);
            else
                StepBackTo(newTime);
            
            return base.Update(elapsedtime, lastupdatetime);
        }

    }
}
