using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Shared.Slot.Anticipation.Calculator
{
    /// <summary>
    /// A reel anticipates where the config names it and the anticipated icons on the reels before it number within
    /// the config's icon count range (with its ends).
    /// </summary>
    public class ManualReelCalculator : IAnticipatorCalculator
    {
        private readonly ManualReelCalculatorConfig _config;

        public ManualReelCalculator(ManualReelCalculatorConfig config)
        {
            _config = config;
        }

        public IList<IReelAnticipationResult> Calculate(List<List<int>> viewReels, IList<int> anticipatedIcons)
        {
            var results = new List<IReelAnticipationResult>();
            var count = 0;
            for (var reel = 0; reel < viewReels.Count; reel++)
            {
                var limit = _config.IconCountLimit;
                if (_config.ReelIndexes != null && _config.ReelIndexes.Contains(reel)
                    && (limit == null || (count >= limit.Min && count <= limit.Max)))
                {
                    results.Add(new ReelAnticipationResult(reel, anticipatedIcons));
                }

                count += viewReels[reel].Count(anticipatedIcons.Contains);
            }

            return results;
        }
    }
}
