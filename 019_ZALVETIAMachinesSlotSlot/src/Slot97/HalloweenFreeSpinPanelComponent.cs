/*
 * Connects the free spin state provider to the panel and merges won free spins into the current
 * response. Subscribe and Unsubscribe attach and detach the same three handlers. Begin and spin
 * events reach the panel only in magic orb mode, while every end hides it. After the bonus,
 * awarded spins are added to the counters and a Recovery message republishes them.
 */
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using static ReelsEngine.EventArgs.FreeSpins;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenFreeSpinPanelComponent : ProgressPanelComponent<HalloweenFreeSpinPanel>
    {
        private readonly HalloweenFreeSpinStateProvider _freeSpinStateProvider;
        public HalloweenFreeSpinPanelComponent(HalloweenFreeSpinPanel progressPanel, ISlotBonus progressBonus, HalloweenFreeSpinStateProvider freeSpinStateProvider) 
            : base(progressPanel, progressBonus)
        {
            _freeSpinStateProvider = freeSpinStateProvider;
        }

        public override void Initialize()
        {
            // The prize pool takes the free spin amount of the spin result and is written before
            // the base initialisation runs.
            ProgressiveState.coinsPrizePool = SpinResult.freeSpinsAmount;
            base.Initialize();
        }

        public override void Subscribe()
        {
            _freeSpinStateProvider.EndFreeSpin += OnEndFreeSpin;
            _freeSpinStateProvider.FreeSpin += OnFreeSpin;
            _freeSpinStateProvider.BeginFreeSpin += OnBeginFreeSpin;
        }

        private void OnBeginFreeSpin(bool isMagicOrb)
        {
            if (isMagicOrb)
            {
                // Progress restarts at zero each time an orb free spin series begins, so the view
                // redraws every step as empty.
                ProgressiveState.currentProgress = 0;
                _progressPanel.OnBeginFreeSpin(ProgressiveState);
            }
        }

        private void OnFreeSpin(bool isMagicOrb)
        {
            if (isMagicOrb)
                _progressPanel.OnOrbFreeSpin();
        }

        private void OnEndFreeSpin()
        {
            _progressPanel.OnEndOrbFreeSpin();
        }

        public override void Unsubscribe()
        {
            _freeSpinStateProvider.EndFreeSpin -= OnEndFreeSpin;
            _freeSpinStateProvider.FreeSpin -= OnFreeSpin;
            _freeSpinStateProvider.BeginFreeSpin -= OnBeginFreeSpin;
        }

        protected override void ProcessBonusResult(SlotBonusResult result)
        {
            CurrentResponse.IsScatter = false;
            CurrentResponse.FreeSpins.IsBegin = false;

            // Awarded spins add to the remaining and total counts, e.g. Count 5 and a scatter of 3
            // give Count 8, CurrentFreeSpins 8 and TotalFreeSpins raised by 3.
            CurrentResponse.FreeSpins.Count += result.ScatterInfo.FreeSpinCount;
            CurrentResponse.freeSpinModeId = ProgressId;
            CurrentResponse.CurrentFreeSpins = CurrentResponse.FreeSpins.Count;
            CurrentResponse.TotalFreeSpins += result.ScatterInfo.FreeSpinCount;

            // The Recovery message carries the updated counters and mode id to its listeners.
            MachineEnvironment.EventAggregator.SendMessageAsync(new Recovery(CurrentResponse.CurrentFreeSpins,
                CurrentResponse.TotalFreeSpins,
                CurrentResponse.FreeSpinsAmount,
                CurrentResponse.freeSpinModeId,
                CurrentResponse.IncreasingFreeSpinMultiplier));
        }
    }
}
