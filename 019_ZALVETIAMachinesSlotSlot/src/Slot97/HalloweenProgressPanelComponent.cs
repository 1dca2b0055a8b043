/*
 * Connects the Halloween progress panel to free-spin events and runs the progress bonus. Subscribe
 * and Unsubscribe each call the base first and then add or remove both free-spin handlers.
 * ProgressBonus acts only when the progress result reports a bonus. It then awaits the bonus,
 * processes its result, zeroes the coin prize pool and tells the panel the bonus has finished.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenProgressPanelComponent : ProgressPanelComponent<HalloweenProgressPanel>
    {
        private readonly HalloweenFreeSpinStateProvider _freeSpinStateProvider;

        public HalloweenProgressPanelComponent(HalloweenProgressPanel progressPanel, ISlotBonus progressBonus, HalloweenFreeSpinStateProvider freeSpinStateProvider) : base(progressPanel, progressBonus)
        {
            _freeSpinStateProvider = freeSpinStateProvider;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            _freeSpinStateProvider.EndFreeSpin += OnEndFreeSpin;
            _freeSpinStateProvider.FreeSpin += OnFreeSpin;
        }

        private void OnFreeSpin(bool isMagicOrb)
        {
            _progressPanel.OnFreeSpin(isMagicOrb);
        }

        private void OnEndFreeSpin()
        {
            _progressPanel.OnEndFreeSpin();
        }

        public override void Unsubscribe()
        {
            base.Unsubscribe();
            _freeSpinStateProvider.EndFreeSpin -= OnEndFreeSpin;
            _freeSpinStateProvider.FreeSpin -= OnFreeSpin;
        }

        protected override async Task ProgressBonus(ProgressResult progressResult, ProgressiveState progressiveDto)
        {
            if (progressResult.IsBonus)
            {
                // Awaiting here holds the panel update until the bonus popups have closed;
                // SpinResult is the base component's current spin.
                SlotBonusResult result = await _progressBonus.Run(SpinResult);
                ProcessBonusResult(result);
                // This sets the pool to zero on the caller's state object before the panel reads
                // it, so the view shows 0 coins after a bonus.
                progressiveDto.coinsPrizePool = 0;
                _progressPanel.BonusFinished(SpinResult, progressiveDto);
            }
        }
    }
}
