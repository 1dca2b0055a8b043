using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Components.BigIcon.Calculator
{
    /// <summary>
    /// Finds the big icons of a view: the icons drawn over several cells, and whether the view shows big icons.
    /// </summary>
    public interface IBigIconCalculator
    {
        IEnumerable<BigIconDto> GetIcons();

        bool IsBigIcons();
    }
}
