/*
 * Builds a WheelController in Initialize from the node, sectors, states and sector detector that
 * the subclass supplies, sets it on the start sector, and passes its Stopped event on as
 * WheelStopped. Start, WaitStopAsync and Sectors only forward to that controller, so Initialize
 * must run first: before it, WheelController is null and they throw. Dispose unhooks the two
 * handlers and disposes the controller, and returns at once if Initialize never ran.
 */
namespace ZALVETIA.Machines.Slot.Wheel
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Evtero;
    using Evtero.Models;

    /// <summary>
    /// A wheel as a game puts it together: its node, sectors, spin states and sector detection come from the
    /// subclass; once initialized the wheel rests on its start sector and spins onto the sector it is told.
    /// </summary>
    public abstract class WheelControllerFacadeBase : IDisposable
    {
        private readonly IFramePulse _framePulse;
        private readonly IWheelSectorChangedSoundHandler _sectorChangedSoundHandler;
        /// <summary>
        /// Position in the list CreateSectors returns; it must be a valid index of that list, or
        /// Initialize fails when it sets the start sector.
        /// </summary>
        private readonly int _startSectorIndex;
        /// <summary>
        /// Passed to SetSector: Unique rests the wheel at the sector's middle, Left at its start
        /// angle.
        /// </summary>
        private readonly WheelSegmentType _segmentType;

        protected WheelControllerFacadeBase(IFramePulse framePulse, IWheelSectorChangedSoundHandler sectorChangedSoundHandler,
            int startSectorIndex, WheelSegmentType segmentType = WheelSegmentType.Unique)
        {
            _framePulse = framePulse;
            _sectorChangedSoundHandler = sectorChangedSoundHandler;
            _startSectorIndex = startSectorIndex;
            _segmentType = segmentType;
        }

        /// <summary>The wheel stands on the sector it was told.</summary>
        public event Action<IWheelSector> WheelStopped;

        public WheelController WheelController { get; private set; }

        public IReadOnlyList<IWheelSector> Sectors => WheelController.Sectors;

        public virtual void Initialize()
        {
            // The four abstract factories are called here only, once per Initialize, left to right
            // in argument order.
            WheelController = new WheelController(_framePulse, GetWheelTransform(), CreateSectors(), CreateStates(),
                CreateSectorDetector(), _sectorChangedSoundHandler);
            // The handlers are hooked only after the start sector is set, so this facade's
            // handlers are not attached while SetSector runs.
            WheelController.SetSector(WheelController.Sectors[_startSectorIndex], _segmentType);
            WheelController.AngleChanged += OnAngleChanged;
            WheelController.Stopped += OnWheelStopped;
        }

        public void Start(IWheelSector stopSector)
        {
            WheelController.Start(stopSector);
        }

        public Task WaitStopAsync()
        {
            return WheelController.WaitStopAsync();
        }

        public virtual void Dispose()
        {
            if (WheelController == null)
            {
                return;
            }

            WheelController.AngleChanged -= OnAngleChanged;
            WheelController.Stopped -= OnWheelStopped;
            WheelController.Dispose();
        }

        /// <summary>
        /// Called with each angle the controller reports once initialized; it does nothing unless a
        /// subclass overrides it.
        /// </summary>
        protected virtual void OnAngleChanged(float angle)
        {
        }

        protected abstract TransformModel GetWheelTransform();

        protected abstract IReadOnlyList<IWheelSector> CreateSectors();

        protected abstract IReadOnlyList<IWheelState> CreateStates();

        protected abstract ISectorDetector CreateSectorDetector();

        /// <summary>
        /// Forwards the controller's stop with the same sector to WheelStopped subscribers.
        /// </summary>
        private void OnWheelStopped(IWheelSector sector)
        {
            WheelStopped?.Invoke(sector);
        }
    }
}
