using System;
using System.Linq;
using ZALVETIA.Machines.VideoSlot.NRE.Config.Config;

namespace ZALVETIA.Machines.VideoSlot.NRE
{
    /// <summary>
    /// The video slot's reels engine: a reel a strip of the config's static reels, started with the
    /// settings of the kind of spin (regular, free spin, respin) and stopped one after another on the
    /// result the slot injects; Stopped tells when the last reel has stopped.
    /// </summary>
    public class ReelsEngine : IDisposable
    {
        /// <summary>The bounce a stop makes when the config's stop section sets none, in seconds.</summary>
        private const float DefaultBounceDuration = 0.3f;

        private readonly ReelsEngineConfig _config;
        private readonly Reel[] _reels;
        private ReelsEngineConfig.SpinSection _spin;
        private bool _running;

        public event Action Stopped;

        public ReelsEngine(ReelsEngineConfig config)
        {
            _config = config;
            _spin = config.regularSpinConfig;
            _reels = config.staticConfig.reels.Select((strip, i) => new Reel(i, strip.Length)).ToArray();
        }

        public int GetReelsCount() => _reels.Length;

        public Reel GetReel(int index) => index >= 0 && index < _reels.Length ? _reels[index] : null;

        /// <summary>The strip reel index spins in the current kind of spin: its own when the spin section sets one, else the static one.</summary>
        public int[] GetReelConfig(int index)
        {
            var strips = _spin.spinedReels;
            return strips != null && strips.Length > index ? strips[index] : _config.staticConfig.reels[index];
        }

        public void Start(SpinType mode)
        {
            _spin = mode == SpinType.FreeSpin ? _config.freeSpinConfig
                : mode == SpinType.ReSpin ? _config.reSpinConfig
                : _config.regularSpinConfig;
            _running = true;
            for (var i = 0; i < _reels.Length; i++)
            {
                _reels[i].Start(i * _spin.spinStartDelay / 1000f, _spin.spinSpeed * Direction(i), _spin.accelerationDuration / 1000f);
            }
        }

        /// <summary>
        /// Stops the reels one after another, spinStopDelay apart; a reel flagged in anticipation (from
        /// the first flagged on) spins on at the anticipated speed for the anticipation's extra time.
        /// </summary>
        public void Stop(bool[] anticipation)
        {
            var bounce = _config.stopConfig.bounceDuration > 0 ? _config.stopConfig.bounceDuration : DefaultBounceDuration;
            var anticipationConfig = _config.anticipationConfig;
            var extra = 0f;
            for (var i = 0; i < _reels.Length; i++)
            {
                var anticipated = anticipation != null && anticipation.Length > i && anticipation[i] && _spin.useAnticipation;
                extra += anticipated ? anticipationConfig.continueDurationAnticipating / 1000f : anticipationConfig.continueDurationNotAnticipating / 1000f;
                var speed = anticipated ? anticipationConfig.anticipatedSpinSpeed : _spin.spinSpeed;
                _reels[i].Stop(i * _spin.spinStopDelay / 1000f + extra, speed * Direction(i), bounce);
            }
        }

        public void ForceStop()
        {
            foreach (var reel in _reels)
            {
                reel.ForceStop();
            }
            CheckStopped();
        }

        public void Update(float dt)
        {
            foreach (var reel in _reels)
            {
                reel.Update(dt);
            }
            CheckStopped();
        }

        /// <summary>A stop can be pressed while the spin has a time to spin on before it stops.</summary>
        public bool IsSpinStopFeatureEnabled() => _spin.continueDuration > 0;

        /// <summary>Every reel spins at full speed with no stop asked yet.</summary>
        public bool CanStop() => _running && _reels.All(r => r.IsSpinning);

        /// <summary>Every reel has spun at full speed for the spin's continue duration.</summary>
        public bool NeedStop() => CanStop() && _reels.All(r => r.GetStateTime() * 1000f >= _spin.continueDuration);

        public void Dispose()
        {
            Stopped = null;
        }

        private int Direction(int reel)
        {
            var directions = _spin.directions;
            return directions != null && directions.Length > reel && directions[reel] < 0 ? -1 : 1;
        }

        private void CheckStopped()
        {
            if (_running && _reels.All(r => r.IsStopped))
            {
                _running = false;
                Stopped?.Invoke();
            }
        }
    }
}
