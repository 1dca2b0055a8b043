using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Components.LandingAnimator
{
    /// <summary>
    /// Whether the jackpot can still be won as the reels stop one after another: once a spin's view is known
    /// (ProcessViewReels), a reel's landing is allowed (its jackpot icons anticipated) while the jackpot icons shown on
    /// it and the reels before it, with the most each later reel can show, reach the icons a win needs.
    /// </summary>
    public class LandingCalculator
    {
        private readonly int[] _maxIconsOnReels;
        private readonly ICollection<int> _icons;
        private readonly int _minimumIconsToWin;
        private bool[] _allowed = new bool[0];

        public LandingCalculator(int[] maxIconsOnReels, ICollection<int> icons, int minimumIconsToWin)
        {
            _maxIconsOnReels = maxIconsOnReels;
            _icons = icons;
            _minimumIconsToWin = minimumIconsToWin;
        }

        public void ProcessViewReels(List<List<int>> viewReels)
        {
            _allowed = new bool[viewReels.Count];
            var shown = 0;
            for (int reel = 0; reel < viewReels.Count; reel++)
            {
                shown += viewReels[reel].Count(_icons.Contains);
                var stillPossible = 0;
                for (int later = reel + 1; later < viewReels.Count && later < _maxIconsOnReels.Length; later++)
                {
                    stillPossible += _maxIconsOnReels[later];
                }
                _allowed[reel] = shown + stillPossible >= _minimumIconsToWin;
            }
        }

        public bool IsLandingAllowed(int reel)
        {
            return reel >= 0 && reel < _allowed.Length && _allowed[reel];
        }
    }
}
