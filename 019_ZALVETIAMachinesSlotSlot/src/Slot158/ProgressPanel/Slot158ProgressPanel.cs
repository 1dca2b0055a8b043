/*
 * Drives the Slot158 progress panel on top of the Slot129 panel and also tracks a "progress loop
 * step" that arrives by event. Initialize registers the panel as a listener. Deinitialize removes
 * it, so the two calls have to be paired. The first ProgressionUpdate initializes the step
 * display. Later updates only store the step, and the view shows it after UpdateProgressAsync or
 * after ProgressiveBonusCompleted. EnginesSwitched locks the panel whenever more than one engine
 * runs or free spins are active.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot158.ProgressPanel
{
    using System.Collections.Generic;
    using System.Threading.Tasks;

    using ZALVETIA.Machines.Slot.Components.ProgressPanel;
    using ZALVETIA.Machines.Slot.EnvironmentComponents;
    using ZALVETIA.Machines.Slot.Slot.Slot129.ProgressPanel;

    using ReelsEngine.BaseGame;

    using Slots.Common;
    using Slots.Common.API.Model.Machine;
    using Events = ZALVETIA.Machines.Slot.Events;

    internal class Slot158ProgressPanel : Slot129ProgressPanel<Slot158ProgressPanelView>,
        IListener<Slot158Events.EnginesSwitched>,
        IListener<Slot158Events.ProgressionUpdate>,
        IListener<Events.SlotEvents.ProgressiveBonusCompleted>
    {
        private IEventAggregator _eventAggregator;

        /// <summary>
        /// This is the latest step from ProgressionUpdate. It is zero until the first such message
        /// arrives.
        /// </summary>
        private int _nextProgressLoopStep;

        /// <summary>
        /// This flag makes only the first ProgressionUpdate call InitializeProgressSteps.
        /// </summary>
        private bool _isInitialHandle = true;

        public Slot158ProgressPanel(Slot158ProgressPanelView view, List<int> progressIcons)
            : base(view, progressIcons)
        {

        }

        public override void Initialize(ProgressiveState progressiveState, MachineEnvironment machineEnvironment)
        {
            base.Initialize(progressiveState, machineEnvironment);
            _eventAggregator = machineEnvironment.EventAggregator;
            _eventAggregator.AddListener(this);
        }

        public override async Task<ProgressResult> UpdateProgressAsync(SpinResult spinResult, ProgressiveState progressiveState)
        {
            ProgressResult result = await base.UpdateProgressAsync(spinResult, progressiveState);
            // Current is overwritten with the server's progress once the base update has finished.
            Current = progressiveState.currentProgress;
            _view.UpdateProgressSteps(_nextProgressLoopStep);
            return result;
        }

        protected override List<IconIndex> GetIconsToAnimate(List<IconIndex> icons, int nextProgressValue)
        {
            // Every icon is animated, whatever the next progress value is.
            return icons;
        }

        public void Handle(Slot158Events.EnginesSwitched message)
        {
            var isSingleEngine = message.EngineCount == 1;
            // EngineCount 2 locks the panel. EngineCount 1 locks it only during free spins.
            SetLock(!isSingleEngine || message.IsFreeSpins);
        }

        public void OnMinigameComplete(ProgressiveState state)
        {
            // The progress wraps at the progressive size, so 23 with size 10 shows 3.
            _view.InitProgress(
                state.currentProgress % state.progressiveSize,
                state.progressiveSize,
                state.coinsPrizePool
            );
        }

        public void Deinitialize()
        {
            _eventAggregator.RemoveListener(this);
        }

        public void Handle(Slot158Events.ProgressionUpdate message)
        {
            _nextProgressLoopStep = message.CurrentProgressLoopStep;

            if (_isInitialHandle)
            {
                _view.InitializeProgressSteps(_nextProgressLoopStep);
                _isInitialHandle = false;
            }
        }

        public void Handle(Events.SlotEvents.ProgressiveBonusCompleted message)
        {
            _view.UpdateProgressSteps(_nextProgressLoopStep);
        }
    }
}
