/*
 * Spins a wheel's transform frame by frame through an ordered list of spin states until it lands
 * on a given stop sector. Start subscribes to the frame pulse and enters the first state. Each
 * pulse applies the current state's turned degrees and moves on once that state completes. Every
 * angle change updates the transform and raises AngleChanged. When the detector finds a new
 * sector, the sound handler and SectorChanged are called. When the states run out, the controller
 * unsubscribes, raises Stopped and completes the task WaitStopAsync returns.
 */
namespace ZALVETIA.Machines.Slot.Wheel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Evtero;
    using Evtero.Models;

    /// <summary>
    /// Turns a wheel's node on the frame pulse through its spin's states, in order, onto the sector it is told;
    /// tells each sector that comes under the pointer and the stop.
    /// </summary>
    public class WheelController : IDisposable
    {
        private readonly IFramePulse _framePulse;
        private readonly TransformModel _transform;
        private readonly IReadOnlyList<IWheelState> _states;
        private readonly ISectorDetector _sectorDetector;
        private readonly IWheelSectorChangedSoundHandler _soundHandler;
        private TaskCompletionSource<IWheelSector> _stop;
        private IWheelSector _stopSector;
        /// <summary>
        /// -1 means not spinning; IsRotating reads it, and it is -1 exactly while no pulse handler
        /// is attached.
        /// </summary>
        private int _stateIndex = -1;
        private float _angle;

        public WheelController(IFramePulse framePulse, TransformModel transform, IReadOnlyList<IWheelSector> sectors,
            IReadOnlyList<IWheelState> states, ISectorDetector sectorDetector, IWheelSectorChangedSoundHandler soundHandler)
        {
            _framePulse = framePulse;
            _transform = transform;
            Sectors = sectors;
            _states = states;
            _sectorDetector = sectorDetector;
            _soundHandler = soundHandler;
            // Starts from the transform's angle so the first detected sector matches what is
            // shown; CurrentSector stays null if no sector holds that angle.
            _angle = transform.Angle;
            CurrentSector = sectorDetector.Detect(_angle, sectors);
        }

        public event Action<IWheelSector> SectorChanged;

        public event Action<float> AngleChanged;

        public event Action<IWheelSector> Stopped;

        public IReadOnlyList<IWheelSector> Sectors { get; }

        public IWheelSector CurrentSector { get; private set; }

        public bool IsRotating => _stateIndex >= 0;

        /// <summary>Sets the wheel at rest on the sector's middle (on its start angle for a Left segment type).</summary>
        public void SetSector(IWheelSector sector, WheelSegmentType segmentType = WheelSegmentType.Unique)
        {
            SetAngle(segmentType == WheelSegmentType.Left ? sector.Segment.StartAngle : sector.Segment.MiddleAngle);
        }

        /// <summary>Spins the wheel from its angle through all its states onto the sector.</summary>
        public void Start(IWheelSector stopSector)
        {
            _stopSector = stopSector;
            _stop = new TaskCompletionSource<IWheelSector>();
            // Subscribes only when not already spinning, so a restart mid-spin keeps a single
            // handler and runs the states again from the first.
            if (!IsRotating)
            {
                _framePulse.FramePulsate += OnFramePulsate;
            }

            _stateIndex = -1;
            EnterNextState();
        }

        /// <summary>Ends when the wheel stands on its stop sector (at once when it is not spinning).</summary>
        public Task WaitStopAsync()
        {
            // A completed task when not spinning, including before any Start.
            return IsRotating ? _stop.Task : Task.CompletedTask;
        }

        public void Dispose()
        {
            _framePulse.FramePulsate -= OnFramePulsate;
            _stateIndex = -1;
        }

        private void OnFramePulsate(float frameTime)
        {
            var state = _states[_stateIndex];
            // States report unsigned degrees; the sign WheelUtils gives for the state's direction
            // decides whether they add to or subtract from the angle.
            SetAngle(_angle + WheelUtils.GetSign(state.Direction) * state.Update(frameTime));
            if (state.IsCompleted)
            {
                EnterNextState();
            }
        }

        private void EnterNextState()
        {
            while (++_stateIndex < _states.Count)
            {
                var state = _states[_stateIndex];
                // Each state is told the planned degrees of the states after it; for example, 720
                // and 360 still to come gives 1080, so it can aim at the stop sector allowing for
                // them.
                state.Enter(_states.Skip(_stateIndex + 1).Sum(s => s.PlannedDistance));
                state.PrepareAction(_angle, _stopSector);
                // A state already complete on entry is passed over in the same call, so it takes
                // no frame.
                if (!state.IsCompleted)
                {
                    return;
                }
            }

            // Reached only when no state is left; it unsubscribes and resets the index before
            // Stopped, so handlers see IsRotating false.
            _framePulse.FramePulsate -= OnFramePulsate;
            _stateIndex = -1;
            Stopped?.Invoke(_stopSector);
            _stop.TrySetResult(_stopSector);
        }

        private void SetAngle(float angle)
        {
            _angle = WheelUtils.AsCircleAngle(angle);
            _transform.Angle = _angle;
            AngleChanged?.Invoke(_angle);
            var sector = _sectorDetector.Detect(_angle, Sectors);
            // An angle in the same sector raises nothing, and a null detection keeps the previous
            // CurrentSector.
            if (sector != null && sector != CurrentSector)
            {
                CurrentSector = sector;
                _soundHandler.OnSectorChanged(sector);
                SectorChanged?.Invoke(sector);
            }
        }
    }
}
