/*
 * Plays character idle animations at random intervals: Initialize starts a repeating timer, and
 * each time it elapses the controller is asked to idle and the timer is reset to a fresh random
 * interval.
 */
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Slot.Slot450.Configs;
using Evtero;
using Evtero.Ext.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Character
{
    public class Slot450CharacterIdleAnimationHandler : SlotComponent
    {
        private GameTimer _timer;
        private readonly Slot450CharacterController _characterController;
        private readonly Slot450MainConfig _config;

        public Slot450CharacterIdleAnimationHandler(Slot450CharacterController characterController,
            Slot450MainConfig config)
        {
            _characterController = characterController;
            _config = config;
        }

        public override void Initialize()
        {
            StartTimer();
        }

        private void StartTimer()
        {
            var interval = RandomUtils.Next(_config.CharacterConfig.IdleAnimationMinInterval, _config.CharacterConfig.IdleAnimationMaxInterval);
            // Rounds the interval down to a whole number of animation durations; 7300 with a
            // duration of 2000 becomes 6000. A zero duration throws here, and a random value below
            // one duration gives zero.
            interval -= interval % _config.CharacterConfig.AnimationDuration;
            // The timer and its handler are created once; later calls only reset its interval.
            if (_timer == null)
            {
                _timer = new GameTimer(interval, GameTimer.TimerMode.Repeatedly);
                _timer.Elapsed += OnTimerElapsed;
            }
            else
            {
                _timer.ResetTo(interval);
            }

            _timer.Start();
        }

        private void OnTimerElapsed()
        {
            _characterController.TryStartIdleAnimation();
            StartTimer();
        }

        public override void Dispose()
        {
            // Assumes Initialize ran, since _timer is only created there.
            _timer.Stop();
            _timer.Elapsed -= OnTimerElapsed;
            base.Dispose();
        }
    }
}
