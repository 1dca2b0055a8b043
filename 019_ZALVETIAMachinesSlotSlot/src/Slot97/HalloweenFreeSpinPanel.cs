/*
 * Passes free spin phases to its view: a beginning copies the progress into Current and redraws
 * the view from the progressive state, an orb spin shows the panel and the end hides it.
 */
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using Slots.Common.API.Model.Machine;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenFreeSpinPanel : ProgressPanel<HalloweenFreeSpinPanelView>
    {
        public HalloweenFreeSpinPanel(HalloweenFreeSpinPanelView view, List<int> progressIcons)
            : base(view, progressIcons)
        {
        }

        public void OnBeginFreeSpin(ProgressiveState progressiveState)
        {
            Current = progressiveState.currentProgress;
            // The view redraws every step and picture from these three values.
            _view.InitProgress(progressiveState.currentProgress, progressiveState.progressiveSize, progressiveState.coinsPrizePool);
        }

        public void OnOrbFreeSpin()
        {
            _view.Show();
        }

        public void OnEndOrbFreeSpin()
        {
            _view.Hide();
        }
    }
}
