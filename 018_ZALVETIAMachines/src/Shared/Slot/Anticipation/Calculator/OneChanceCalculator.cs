using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator
{
    /// <summary>
    /// Anticipation by count with one chance: only the first reel that anticipates by the
    /// config's ranges does.
    /// </summary>
    public class OneChanceCalculator : ByCountCalculator, IAnticipatorCalculator
    {
        public OneChanceCalculator(AnticipationCalculatorConfig config) : base(config)
        {
        }

        public new IList<IReelAnticipationResult> Calculate(List<List<int>> viewReels, IList<int> anticipatedIcons)
        {
            return base.Calculate(viewReels, anticipatedIcons).Take(1).ToList();
        }
    }
}
