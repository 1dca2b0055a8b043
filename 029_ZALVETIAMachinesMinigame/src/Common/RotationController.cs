using System;
using System.Threading.Tasks;
using Evtero;

namespace ZALVETIA.Machines.Minigame.Common
{
    /// <summary>
    /// Turns a wheel of sectors: it speeds up to its top speed, turns, and brakes evenly so that
    /// it comes to rest with the asked sector under the pointer. Angles are in degrees; sector i
    /// is under the pointer at i * 360 / sectorsCount. The wheel moves when its owner calls
    /// Update with each frame's time (ms) of the pulse it turns on. A lug stands at every sector's
    /// edge (shifted by the lug offset) and each one the wheel passes is told (CollidedWithLug).
    /// </summary>
    public class RotationController : IDisposable
    {
        protected readonly IRotateable _sectorsObject;
        protected readonly IRotateable _blinkingSectorObject;
        protected readonly int _sectorsCount;
        protected readonly float _lugOffsetAngle;
        protected readonly IFramePulse _pulser;

        /// <summary>Top speed in degrees per ms (maxVelocity turns per second).</summary>
        private readonly float _maxVelocity;

        private float _velocity;
        private float _acceleration;
        private bool _isBraking;
        private float _brakingVelocity;
        private float _brakingDistance;
        private float _brakingDuration;
        private float _brakingTime;
        private float _brakingStartAngle;
        private TaskCompletionSource<bool> _stopCompletion;

        public RotationController(IRotateable sectorsObject, IRotateable blinkingSectorObject, int sectorsCount, float lugOffsetAngle,
            IFramePulse pulser, float maxVelocity)
        {
            _sectorsObject = sectorsObject;
            _blinkingSectorObject = blinkingSectorObject;
            _sectorsCount = sectorsCount;
            _lugOffsetAngle = lugOffsetAngle;
            _pulser = pulser;
            _maxVelocity = maxVelocity * 360f / 1000f;
        }

        /// <summary>A lug at a sector's edge has passed the pointer.</summary>
        public event Action CollidedWithLug;

        /// <summary>The wheel begins to brake; the argument is the braking time (ms).</summary>
        public event Action<float> Stopping;

        protected float SectorAngle => 360f / _sectorsCount;

        public bool IsRotating => _velocity > 0f || _acceleration > 0f;

        /// <summary>Starts the wheel; it reaches its top speed after accelerationDuration ms.</summary>
        public void Start(float accelerationDuration)
        {
            _isBraking = false;
            _acceleration = accelerationDuration > 0f ? _maxVelocity / accelerationDuration : float.PositiveInfinity;
        }

        /// <summary>
        /// Brakes the wheel so that it rests on the sector after at least the given number of
        /// whole turns; the task ends when it rests.
        /// </summary>
        public Task StopAsync(int sector, float minBreakingTurnoverCount)
        {
            _stopCompletion?.TrySetCanceled();
            _stopCompletion = new TaskCompletionSource<bool>();
            if (_velocity <= 0f)
            {
                // A wheel at rest goes to its sector at once.
                SetStoppedSector(sector);
                _stopCompletion.TrySetResult(true);
                return _stopCompletion.Task;
            }
            _acceleration = 0f;
            _isBraking = true;
            _brakingVelocity = _velocity;
            _brakingStartAngle = _sectorsObject.Angle;
            _brakingDistance = GetBreakingDistance(GetSectorAngle(sector), minBreakingTurnoverCount);
            _brakingDuration = 2f * _brakingDistance / _brakingVelocity;
            _brakingTime = 0f;
            Stopping?.Invoke(_brakingDuration);
            return _stopCompletion.Task;
        }

        /// <summary>Puts the wheel at rest on the sector.</summary>
        public void SetStoppedSector(int sector)
        {
            _velocity = 0f;
            _acceleration = 0f;
            _isBraking = false;
            _sectorsObject.Angle = GetSectorAngle(sector);
            if (_blinkingSectorObject != null)
            {
                _blinkingSectorObject.Angle = _sectorsObject.Angle;
            }
        }

        /// <summary>
        /// The way (degrees) the wheel goes from where it is to rest on the desired angle: forward
        /// to it, plus the whole turns asked.
        /// </summary>
        protected virtual float GetBreakingDistance(float desiredAngle, float minBreakingTurnoverCount)
        {
            float forward = (desiredAngle - _sectorsObject.Angle) % 360f;
            if (forward < 0f)
            {
                forward += 360f;
            }
            return forward + minBreakingTurnoverCount * 360f;
        }

        /// <summary>Moves the wheel by one frame of frameTime ms.</summary>
        public void Update(float frameTime)
        {
            float from = _sectorsObject.Angle;
            float to;
            if (_isBraking)
            {
                _brakingTime = Math.Min(_brakingTime + frameTime, _brakingDuration);
                // Even braking: the way gone is v0 t - a t^2 / 2, with a = v0 / T.
                float t = _brakingTime;
                float travelled = _brakingVelocity * t - _brakingVelocity / _brakingDuration * t * t / 2f;
                to = _brakingStartAngle + travelled;
                _velocity = _brakingVelocity * (1f - t / _brakingDuration);
            }
            else
            {
                if (_acceleration > 0f)
                {
                    _velocity = Math.Min(_maxVelocity, _velocity + _acceleration * frameTime);
                    if (_velocity >= _maxVelocity)
                    {
                        _acceleration = 0f;
                    }
                }
                to = from + _velocity * frameTime;
            }
            _sectorsObject.Angle = to;
            if (_blinkingSectorObject != null)
            {
                _blinkingSectorObject.Angle = to;
            }
            RaiseLugs(from, to);

            if (_isBraking && _brakingTime >= _brakingDuration)
            {
                _isBraking = false;
                _velocity = 0f;
                _stopCompletion?.TrySetResult(true);
            }
        }

        private void RaiseLugs(float from, float to)
        {
            int passed = (int)Math.Floor((to - _lugOffsetAngle) / SectorAngle) - (int)Math.Floor((from - _lugOffsetAngle) / SectorAngle);
            for (int i = 0; i < passed; i++)
            {
                CollidedWithLug?.Invoke();
            }
        }

        private float GetSectorAngle(int sector)
        {
            return sector * SectorAngle % 360f;
        }

        public void Dispose()
        {
            _stopCompletion?.TrySetCanceled();
            _stopCompletion = null;
            CollidedWithLug = null;
            Stopping = null;
        }
    }
}
