using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ReelsEngine.BaseGame;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;

namespace ZALVETIA.Machines.Slot.Slot.Slot129.ProgressPanel
{
    /// <summary>
    /// Machine 129's progress panel (158's stands on it): as the base panel shows a spin's progress, but the icons whose
    /// balls fly to the panel are chosen by GetIconsToAnimate: by default, on a spin that fills the bar, those beyond the
    /// progress it starts the next bar with.
    /// </summary>
    internal class Slot129ProgressPanel<TProgressPanelView> : ProgressPanel<TProgressPanelView>
        where TProgressPanelView : Slot129ProgressPanelView
    {
        public Slot129ProgressPanel(TProgressPanelView view, List<int> progressIcons)
            : base(view, progressIcons)
        {
        }

        public override async Task<ProgressResult> UpdateProgressAsync(SpinResult spinResult, ProgressiveState progressiveState)
        {
            var next = progressiveState.currentProgress % progressiveState.progressiveSize;
            // (158 keeps the server's value as its progress: a full bar, its size, begins the next bar empty.)
            var result = new ProgressResult { IsBonus = Current % progressiveState.progressiveSize > next || progressiveState.currentProgress == progressiveState.progressiveSize };
            Current = result.IsBonus ? progressiveState.progressiveSize : next;

            var icons = GetIconsToAnimate(FindProgressIcons(spinResult), next);
            await _view.IncrementProgress(Current, progressiveState.progressiveSize, progressiveState.coinsPrizePool, icons);

            // A full bar starts over once shown.
            if (result.IsBonus)
            {
                Current = next;
            }

            return result;
        }

        /// <summary>The icons whose balls fly: on a filled bar (shown full), those beyond the next bar's progress.</summary>
        protected virtual List<IconIndex> GetIconsToAnimate(List<IconIndex> icons, int nextProgressValue)
        {
            return Current > nextProgressValue ? icons.Skip(nextProgressValue).ToList() : icons;
        }
    }
}
