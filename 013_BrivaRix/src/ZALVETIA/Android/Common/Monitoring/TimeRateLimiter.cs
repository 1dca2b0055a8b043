/*
 * Acts as a time-based gate. CanProceed is true only when strictly more than the cooldown has
 * passed since the last trigger time, which starts at DateTime.MinValue so the first check passes.
 * CanProceed records nothing itself; callers mark a trigger with UpdateLastTriggerTime or set the
 * time explicitly.
 */
using System;

namespace ZALVETIA.Android.Common.Monitoring
{
    public class TimeRateLimiter
    {
        private readonly int _cooldownSeconds; 
        private DateTime _lastTriggerTime = DateTime.MinValue;

        public TimeRateLimiter(int cooldownSeconds)
        {
            _cooldownSeconds = cooldownSeconds;
        }

        public bool CanProceed()
        {
            return DateTime.Now - _lastTriggerTime > TimeSpan.FromSeconds(_cooldownSeconds);
        }

        public void UpdateLastTriggerTime()
        {
            _lastTriggerTime = DateTime.Now;
        }
        
        public void SetLastTriggerTime(DateTime time)
        {
            _lastTriggerTime = time;
        }
    }
}
