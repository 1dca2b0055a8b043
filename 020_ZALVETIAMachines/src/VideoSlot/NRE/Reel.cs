using System;

namespace ZALVETIA.Machines.VideoSlot.NRE
{
    /// <summary>
    /// One reel of the video slot's reels engine. Its position is kept in pixels of a nominal icon
    /// (IconHeight) along its strip and read as a share of the strip (GetOffset), the form the reel's
    /// scene object draws. A spin runs through its states: ReelsStop (the start delay), Slip (speeding
    /// up), InitiateSpin (full speed until a stop is asked), ContinueSpin (the stop delay), Stopping
    /// (slowing onto the injected result), Bounce (the overshoot settling) and Stopped.
    /// </summary>
    public class Reel
    {
        public enum State
        {
            Stopped,
            ReelsStop,
            Slip,
            InitiateSpin,
            ContinueSpin,
            Stopping,
            Bounce,
        }

        /// <summary>The pixels of one icon that the config's speeds (pixels a second) are given in.</summary>
        public const float IconHeight = 100f;
        private const float Fps = 60f;
        private const int BounceIcons = 1;

        private readonly int _index;
        private readonly int _length;
        private State _state = State.Stopped;
        private float _stateTime;
        private float _position;
        private float _speed;
        private float _targetSpeed;
        private float _startDelay;
        private float _accelerationTime;
        private float _continueTime;
        private float _bounceDuration;
        private BounceState _bounce;
        private float _bounceTime;
        private int _bounceStep;
        private int _injection = -1;
        private bool _stopRequested;

        public event Action<int, State> EnterState;
        public event Action<int, State, float> LeaveState;
        public event Action<int> Bounce;
        public event Action<int, int> InjectIcons;
        public event Action<int, int> ResetInjection;

        public Reel(int index, int stripLength)
        {
            _index = index;
            _length = stripLength;
        }

        public State GetCurrentState() => _state;

        /// <summary>Seconds spent in the current state.</summary>
        public float GetStateTime() => _stateTime;

        /// <summary>The position as a share of the strip, in [0, 1).</summary>
        public float GetOffset()
        {
            var length = _length * IconHeight;
            return ((_position % length) + length) % length / length;
        }

        /// <summary>Lays the result's icons from strip position index (the first row) on, as the scene object injects them.</summary>
        public void Inject(int index, int count)
        {
            _injection = Wrap(index);
            InjectIcons?.Invoke(_index, _injection);
        }

        /// <summary>Starts a spin after delay seconds, speeding up to speed (pixels a second) in acceleration seconds.</summary>
        public void Start(float delay, float speed, float acceleration)
        {
            if (_injection >= 0)
            {
                ResetInjection?.Invoke(_index, _injection);
                _injection = -1;
            }
            _startDelay = delay;
            _targetSpeed = speed;
            _accelerationTime = Math.Max(acceleration, 0.001f);
            _speed = 0;
            _stopRequested = false;
            SwitchTo(State.ReelsStop);
        }

        /// <summary>Asks the spinning reel to stop after delay seconds at speed, bouncing for bounceDuration seconds.</summary>
        public void Stop(float delay, float speed, float bounceDuration)
        {
            if (_state == State.Stopped)
            {
                return;
            }
            _continueTime = delay;
            _targetSpeed = speed;
            _bounceDuration = bounceDuration;
            _stopRequested = true;
            if (_state == State.InitiateSpin)
            {
                SwitchTo(State.ContinueSpin);
            }
        }

        /// <summary>Stops the reel at once on its next icon with the result injected.</summary>
        public void ForceStop()
        {
            if (_state == State.Stopped)
            {
                return;
            }
            var index = (int)Math.Floor(_position / IconHeight) + (_targetSpeed < 0 ? -1 : 1);
            _position = index * IconHeight;
            Inject(index, 0);
            SwitchTo(State.Stopped);
        }

        public bool IsSpinning => _state == State.InitiateSpin;

        public bool IsStopped => _state == State.Stopped;

        public void Update(float dt)
        {
            _stateTime += dt;
            switch (_state)
            {
                case State.ReelsStop:
                    if (_stateTime >= _startDelay)
                    {
                        SwitchTo(State.Slip);
                    }
                    break;
                case State.Slip:
                    _speed = _targetSpeed * Math.Min(_stateTime / _accelerationTime, 1f);
                    _position += _speed * dt;
                    if (_stateTime >= _accelerationTime)
                    {
                        SwitchTo(_stopRequested ? State.ContinueSpin : State.InitiateSpin);
                    }
                    break;
                case State.InitiateSpin:
                    _position += _speed * dt;
                    break;
                case State.ContinueSpin:
                    _speed = _targetSpeed;
                    _position += _speed * dt;
                    if (_stateTime >= _continueTime)
                    {
                        _bounce = new BounceState(_bounceDuration, 1f, 1f, BounceIcons, _position, _speed, IconHeight, Fps);
                        _bounceTime = 0;
                        _bounceStep = 0;
                        Inject(_bounce.GetInjectionIndex(), 0);
                        SwitchTo(State.Stopping);
                    }
                    break;
                case State.Stopping:
                case State.Bounce:
                    _bounceTime += dt;
                    var step = Math.Min((int)(_bounceTime * Fps), _bounce.GetStepsCount() - 1);
                    for (; _bounceStep < step; _bounceStep++)
                    {
                        if (_state == State.Stopping && _bounce.IsBounceStep(_bounceStep))
                        {
                            SwitchTo(State.Bounce);
                            Bounce?.Invoke(_index);
                        }
                    }
                    _position = _bounce.GetStep(step);
                    if (step == _bounce.GetStepsCount() - 1)
                    {
                        _position = _bounce.GetStopOffset();
                        SwitchTo(State.Stopped);
                    }
                    break;
            }
        }

        private int Wrap(int index) => ((index % _length) + _length) % _length;

        private void SwitchTo(State state)
        {
            var left = _state;
            var time = _stateTime;
            _state = state;
            _stateTime = 0;
            LeaveState?.Invoke(_index, left, time);
            EnterState?.Invoke(_index, state);
        }
    }
}
