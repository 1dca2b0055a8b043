namespace ZALVETIA.Machines.Slot.SlotCommon.Slot106
{
    using System;
    using ZALVETIA.Machines.Minigame;
    using Evtero.Actions;
    using Evtero.Components;
    using Evtero.Ext;
    using Evtero.Models;
    using ReelsEngine.V2ToV3Migration;

    /// <summary>
    /// Spins a wheel node of equal sectors: speeds up to its turns a second, keeps turning until told a sector, then
    /// slows down onto that sector (sector k sits at offset + k sector angles) and tells that it stopped.
    /// </summary>
    public class RobinHoodWheelController : IWheelController
    {
        private readonly TransformModel _transform;
        private readonly GameComponent _wheel;
        private readonly int _sectorsCount;
        private readonly float _offset;
        private RotationAction _action;
        private float _startAngle;
        private float _speed;
        private float _startDuration;
        private float _stopBegin = -1f;
        private float _stopDuration;
        private float _stopAngle;
        private float _stopDistance;
        private int _sector = -1;

        public event Action WheelStopped;

        public event Action<int> SectorChanged;

        public RobinHoodWheelController(GameComponent wheel, int sectorsCount, float offset = 0f)
        {
            _wheel = wheel;
            _transform = wheel.GetTransformModel();
            _sectorsCount = sectorsCount;
            _offset = offset;
        }

        private float SectorAngle => 360f / _sectorsCount;

        /// <summary>Speeds up over startDuration ms to rotationFrequency turns a second and keeps turning.</summary>
        public void Start(int startDuration, float rotationFrequency = 1f)
        {
            _action?.Cancel();
            _startAngle = _transform.Angle;
            _speed = rotationFrequency * 360f / 1000f;
            _startDuration = Math.Max(startDuration, 0);
            _stopBegin = -1f;
            _action = new RotationAction(this);
            _wheel.StartAction(_action);
        }

        /// <summary>
        /// Slows down over stopDuration ms onto the sector; delay is the time until it stands there.
        /// </summary>
        public void Stop(int sector, int stopDuration, out int delay)
        {
            delay = Math.Max(stopDuration, 0);
            if (_action == null || _action.IsDone)
            {
                SetAngle(TargetAngle(sector));
                WheelStopped?.Invoke();
                return;
            }

            _stopBegin = _action.ElapsedTime;
            _stopDuration = delay;
            _stopAngle = AngleAt(_stopBegin);
            // Slowing down evenly from the speed covers speed * duration / 2; whole turns are added or taken so
            // the wheel lands on the sector's angle nearest to that distance.
            var distance = Mod(TargetAngle(sector) - _stopAngle, 360f);
            var natural = _speed * _stopDuration / 2f;
            distance += 360f * (float)Math.Max(0, Math.Round((natural - distance) / 360f));
            _stopDistance = distance;
        }

        public void Dispose()
        {
            _action?.Cancel();
            _action = null;
        }

        private float TargetAngle(int sector) => Mod(_offset + sector * SectorAngle, 360f);

        private static float Mod(float value, float m) => ((value % m) + m) % m;

        /// <summary>The wheel's angle at the given time of its spin (ms from its start).</summary>
        private float AngleAt(float time)
        {
            if (_stopBegin >= 0f && time >= _stopBegin)
            {
                var t = _stopDuration <= 0f ? 1f : Math.Min((time - _stopBegin) / _stopDuration, 1f);
                return _stopAngle + _stopDistance * (1f - (1f - t) * (1f - t));
            }

            // Speeding up evenly for startDuration, then at full speed.
            if (time < _startDuration)
            {
                return _startAngle + _speed * time * time / (2f * _startDuration);
            }

            return _startAngle + _speed * _startDuration / 2f + _speed * (time - _startDuration);
        }

        private bool Tick(float time)
        {
            SetAngle(AngleAt(time));
            if (_stopBegin < 0f || time < _stopBegin + _stopDuration)
            {
                return false;
            }

            WheelStopped?.Invoke();
            return true;
        }

        private void SetAngle(float angle)
        {
            _transform.Angle = Mod(angle, 360f);
            var sector = (int)Math.Round(Mod(angle - _offset, 360f) / SectorAngle) % _sectorsCount;
            if (sector != _sector)
            {
                _sector = sector;
                SectorChanged?.Invoke(sector);
            }
        }

        /// <summary>Turns the wheel each frame until it stands on its stop sector or is cancelled.</summary>
        private sealed class RotationAction : AbstractAction
        {
            private readonly RobinHoodWheelController _controller;
            private bool _cancelled;

            public RotationAction(RobinHoodWheelController controller)
            {
                _controller = controller;
            }

            public void Cancel() => _cancelled = true;

            protected override bool Update(float elapsedtime, float lastupdatetime) =>
                _cancelled || _controller.Tick(elapsedtime);
        }
    }
}
