/*
 * A progress panel that, on each spin update, fills the view to the full size when the state has a
 * CHANGE_GAME_STAGE checkpoint and otherwise to the current progress. Reset redraws the panel,
 * starting over at zero once progress has reached the size.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.Slot.Slot212.Progressive
{
    class Slot212ProgressPanel : ProgressPanel<Slot212ProgressPanelView>
    {
        public Slot212ProgressPanel(Slot212ProgressPanelView view, List<int> progressIcons)
            : base(view, progressIcons)
        {
        }

        public override async Task<ProgressResult> UpdateProgressAsync(SpinResult spinResult,
            ProgressiveState progressiveState)
        {
            var progress = progressiveState.HasCheckpoint(checkpoint =>
                               checkpoint.winType == "CHANGE_GAME_STAGE")
                ? progressiveState.progressiveSize
                : progressiveState.currentProgress;

            await _view.IncrementProgress(progress, progressiveState.progressiveSize, 0, null);

            return new ProgressResult();
        }

        public void Reset(int currentProgress, int size)
        {
            // A completed bar starts empty: progress 5 of 5 draws 0, while 3 of 5 draws 3.
            var progress = currentProgress == size ? 0 : currentProgress;

            _view.InitProgress(progress, size, 0);
        }
    }
}
