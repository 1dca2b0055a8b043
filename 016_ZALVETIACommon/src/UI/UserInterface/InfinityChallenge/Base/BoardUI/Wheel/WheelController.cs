using System;
using Evtero;
using Evtero.Models;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Wheel
{
    /// <summary>
    /// Turns a wheel on the game's frames: it speeds up to full speed, turns until it is told where
    /// to stop, then slows down onto that angle and says so. Each segment boundary that the wheel
    /// passes is told with the wheel's angle (degrees, 0 to 360).
    /// </summary>
    public class WheelController : IDisposable
    {
        /// <summary>Full speed, degrees a second.</summary>
        private const float FullSpeed = 540f;
        /// <summary>Seconds from rest to full speed.</summary>
        private const float AccelerationTime = 0.5f;
        /// <summary>Whole turns made while slowing down, fewer when stopped by the button.</summary>
        private const int BrakingTurns = 2;
        private const int ButtonBrakingTurns = 1;

        private enum State
        {
            Idle,
            Accelerating,
            Rotating,
            Braking
        }

        private readonly Game _game;
        private readonly Wheel _wheel;
        private readonly float _segmentSize;
        private readonly float _direction;
        private State _state;
        private bool _running;
        private float _travelled;
        private float _brakingDistance;
        private float _brakingSpeed;

        public event Action WheelStopped;

        public event Action<float> NewSegment;

        public WheelController(Game game, TransformModel wheelTransform, int segmentCount, WheelDirection direction)
        {
            _game = game;
            _wheel = new Wheel(wheelTransform);
            _segmentSize = 360f / Math.Max(1, segmentCount);
            _direction = (float)direction;
        }

        /// <summary>
        /// The distance between two angles in degrees, 0 to 180 whichever way round.
        /// </summary>
        public static float NormalizeAngle(float angle)
        {
            float a = ((angle % 360f) + 360f) % 360f;
            return a > 180f ? 360f - a : a;
        }

        /// <summary>
        /// Starts following the game's frames.
        /// </summary>
        public void Run()
        {
            if (!_running)
            {
                _running = true;
                _game.FramePulse.FramePulsate += OnFrame;
            }
        }

        public void StartRotationWheel()
        {
            _state = State.Accelerating;
        }

        /// <summary>
        /// Slows the wheel down, after whole turns, until the segment whose rest angle is given
        /// stands under the pointer (at 0): the wheel then stands at that angle mirrored, as the
        /// segments it tells are read. The segment id is the caller's and is not needed to stop.
        /// </summary>
        public void Stop(int targetSegmentId, float targetAngle, bool isStoppedByButton)
        {
            float current = Angle360(_wheel.Angle);
            float target = Angle360(360f - targetAngle);
            float ahead = _direction > 0 ? target - current : current - target;
            ahead = ((ahead % 360f) + 360f) % 360f;
            _brakingDistance = ahead + 360f * (isStoppedByButton ? ButtonBrakingTurns : BrakingTurns);
            _brakingSpeed = Math.Max(_wheel.Speed, FullSpeed / 4);
            _travelled = 0;
            _state = State.Braking;
        }

        /// <summary>
        /// Ready for the next spin: at rest where it stopped.
        /// </summary>
        public void Reinitialize()
        {
            _state = State.Idle;
            _wheel.Speed = 0;
        }

        private void OnFrame(float frameTimeMs)
        {
            float dt = frameTimeMs / 1000f;
            float step;
            switch (_state)
            {
                case State.Accelerating:
                    _wheel.Speed = Math.Min(FullSpeed, _wheel.Speed + FullSpeed / AccelerationTime * dt);
                    if (_wheel.Speed >= FullSpeed)
                    {
                        _state = State.Rotating;
                    }
                    step = _wheel.Speed * dt;
                    break;
                case State.Rotating:
                    step = _wheel.Speed * dt;
                    break;
                case State.Braking:
                    // The speed falls evenly with the distance left, so the wheel comes to rest
                    // exactly on the target.
                    float left = _brakingDistance - _travelled;
                    _wheel.Speed = Math.Max(_brakingSpeed * (float)Math.Sqrt(left / _brakingDistance), 30f);
                    step = Math.Min(_wheel.Speed * dt, left);
                    _travelled += step;
                    break;
                default:
                    return;
            }

            Turn(step);

            if (_state == State.Braking && _travelled >= _brakingDistance)
            {
                _wheel.Speed = 0;
                _state = State.Idle;
                WheelStopped?.Invoke();
            }
        }

        private void Turn(float step)
        {
            float before = Angle360(_wheel.Angle);
            _wheel.Angle = before + _direction * step;
            float after = Angle360(_wheel.Angle);
            // A segment is entered half a segment before its middle, where the wedges meet.
            float position = (_direction > 0 ? before : 360f - before) + _segmentSize / 2;
            int segmentsBefore = (int)Math.Floor(position / _segmentSize);
            int segmentsAfter = (int)Math.Floor((position + step) / _segmentSize);
            if (segmentsAfter != segmentsBefore)
            {
                NewSegment?.Invoke(after);
            }
        }

        private static float Angle360(float angle) => ((angle % 360f) + 360f) % 360f;

        public void Dispose()
        {
            if (_running)
            {
                _running = false;
                _game.FramePulse.FramePulsate -= OnFrame;
            }
            WheelStopped = null;
            NewSegment = null;
        }
    }
}
