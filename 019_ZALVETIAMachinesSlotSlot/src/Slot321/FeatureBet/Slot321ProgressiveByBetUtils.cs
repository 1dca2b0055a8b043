using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot321.FeatureBet
{
    /// <summary>
    /// What machine 321's progress by bet reads of the current spin: the reels whose every cell holds a sticky icon
    /// (the answer's sticky indexes, counted line by line), on which its footer is updated by hand.
    /// </summary>
    public class Slot321ProgressiveByBetUtils
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;

        public Slot321ProgressiveByBetUtils(IResponseProvider<SpinResponse> responseProvider)
        {
            _responseProvider = responseProvider;
        }

        public IEnumerable<int> GetReelsFullWithSticky()
        {
            var response = _responseProvider.Current;
            var viewReels = response?.ViewReels ?? new List<List<int>>();
            var sticky = (response?.StickyIndexes ?? new List<int>()).ToList();
            return Enumerable.Range(0, viewReels.Count).Where(reel => viewReels[reel].Count > 0 &&
                Enumerable.Range(0, viewReels[reel].Count).All(line => sticky.Contains(line * viewReels.Count + reel)));
        }
    }
}
