using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator
{
    /// <summary>
    /// A reel anticipates where it lies in the config's reel range and the anticipated icons on the reels before it
    /// number within the config's icon count range (both ranges with their ends).
    /// </summary>
    public class ByCountCalculator : IAnticipatorCalculator
    {
        private readonly AnticipationCalculatorConfig _config;

        public ByCountCalculator(AnticipationCalculatorConfig config)
        {
            _config = config;
        }

        public IList<IReelAnticipationResult> Calculate(List<List<int>> viewReels, IList<int> anticipatedIcons)
        {
            var results = new List<IReelAnticipationResult>();
            var count = 0;
            for (var reel = 0; reel < viewReels.Count; reel++)
            {
                if (IsWithin(reel, _config.ReelIndexLimit) && IsWithin(count, _config.IconCountLimit))
                {
                    results.Add(new ReelAnticipationResult(reel, anticipatedIcons));
                }

                count += viewReels[reel].Count(anticipatedIcons.Contains);
            }

            return results;
        }

        private static bool IsWithin(int value, Range range)
        {
            return range == null || (value >= range.Min && value <= range.Max);
        }
    }
}
