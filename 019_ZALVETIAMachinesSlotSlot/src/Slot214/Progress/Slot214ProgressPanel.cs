using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ReelsEngine.BaseGame;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot214.Progress
{
    /// <summary>
    /// One of machine 214's progress panels: after a spin it shows the progress its component hands it (at most its
    /// size), the cells the spin's walking icons crossed a progress icon on (those marked animated) playing; a bonus's
    /// start empties it.
    /// </summary>
    internal class Slot214ProgressPanel : ProgressPanel<Slot214ProgressPanelView>
    {
        private int _size;

        public Slot214ProgressPanel(Slot214ProgressPanelView view, List<int> progressIcons) : base(view, progressIcons)
        {
        }

        public override void Initialize(ProgressiveState progressiveState, MachineEnvironment machineEnvironment)
        {
            base.Initialize(progressiveState, machineEnvironment);
            _size = progressiveState?.progressiveSize ?? 0;
            Current = progressiveState == null ? 0 : Math.Min(progressiveState.currentProgress, _size);
        }

        public Task Run(List<IconIndex> icons, ProgressiveState progressiveState)
        {
            _size = progressiveState.progressiveSize;
            Current = Math.Min(progressiveState.currentProgress, _size);
            return _view.IncrementProgress(Current, _size, progressiveState.coinsPrizePool,
                icons.Where(icon => icon.IsAnimated).ToList());
        }

        public void ResetProgress()
        {
            Reset(_size);
            _view.InitProgress(0, _size, 0);
        }
    }
}
