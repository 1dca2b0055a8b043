/*
 * Non-generic abstract shortcut that fixes the generic Slot156ProgressPanelBase to
 * Slot156ProgressPanelViewBase, passing the view, progress icon ids and icon finder through
 * unchanged.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Slot.Slot134.SubstituteWild;

namespace ZALVETIA.Machines.Slot.Slot.Slot156
{
    internal abstract class Slot156ProgressPanelBase : Slot156ProgressPanelBase<Slot156ProgressPanelViewBase>
    {
        protected Slot156ProgressPanelBase(Slot156ProgressPanelViewBase view, List<int> progressIcons, IIconsFinder iconsFinder) 
            : base(view, progressIcons, iconsFinder)
        {
        }
    }
}
