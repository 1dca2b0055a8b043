/*
 * Drives the progress panel view from free-spin events and bonus completion. A magic-orb free spin
 * hides the panel, any other free spin locks it, and the end of free spins shows it again.
 * BonusFinished finds the progress icons on the reels and passes them to the view together with
 * the progressive state.
 */
using System.Collections.Generic;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenProgressPanel : ProgressPanel<HalloweenProgressPanelView>
    {
        protected override bool IsNeedSkipNextIcon => false;

        public HalloweenProgressPanel(HalloweenProgressPanelView view, List<int> progressIcons)
            : base(view, progressIcons)
        {
        }

        public void OnFreeSpin(bool isMagicOrb)
        {
            if (isMagicOrb)
            {
                _view.Hide();
            }
            else
            {
                _view.Lock();
            }
        }

        public void OnEndFreeSpin()
        {
            _view.Show();
        }

        public void BonusFinished(SpinResult spinResult, ProgressiveState progressiveState)
        {
            // _progressIcons holds the icon indexes given to the base constructor, and the lookup
            // runs against the finished spin's reels.
            var icons = spinResult.FindIcons(_progressIcons);
            _view.BonusFinished(progressiveState.currentProgress, progressiveState.progressiveSize, progressiveState.coinsPrizePool, icons);
        }
    }
}
