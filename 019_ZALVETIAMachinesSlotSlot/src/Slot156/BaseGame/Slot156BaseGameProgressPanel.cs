using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot134.SubstituteWild;

namespace ZALVETIA.Machines.Slot.Slot.Slot156.BaseGame
{
    /// <summary>The base game's progress panel: the collected icons fly to its steps as the progress grows.</summary>
    internal class Slot156BaseGameProgressPanel : Slot156ProgressPanelBase<Slot156BaseGameProgressPanelView>
    {
        private readonly Slot156BaseGameSubstituteIconsHolder _substituteIconsHolder;

        public Slot156BaseGameProgressPanel(Slot156BaseGameProgressPanelView view, List<int> progressIcons,
            IIconsFinder iconsFinder, Slot156BaseGameSubstituteIconsHolder substituteIconsHolder)
            : base(view, progressIcons, iconsFinder)
        {
            _substituteIconsHolder = substituteIconsHolder;
        }
    }
}
