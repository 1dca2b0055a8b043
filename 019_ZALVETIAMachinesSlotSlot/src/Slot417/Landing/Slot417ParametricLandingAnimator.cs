using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Landing
{
    /// <summary>
    /// 417's parametric landing on one of its cell engines: the engine's one reel lands where
    /// the spin's view holds one of the icons in the engine's cell (the cells' engines are the view's cells row by row)
    /// and the view's reel of that cell lands by the parametric rule (its minimum to win, each view reel's cap); where a
    /// rule for the cells is given, only on the cells it lets land.
    /// </summary>
    public class Slot417ParametricLandingAnimator : ParametricLandingAnimator
    {
        private readonly Func<int, int, bool> _isCellLanding;

        public Slot417ParametricLandingAnimator(ReelsEngine.ReelEngine reelEngine, int engineIndex, int gameSubTypeId,
            Func<List<List<int>>> viewReelsGetter, bool playLandingAfterStopPressed, int minimumLandingIconsToWin,
            int[] maxIconsOnReels, int[] iconsIds)
            : this(reelEngine, engineIndex, gameSubTypeId, viewReelsGetter, playLandingAfterStopPressed, minimumLandingIconsToWin,
                maxIconsOnReels, iconsIds, null)
        {
        }

        /// <param name="isCellLanding">Whether an icon lands on the engine of the index.</param>
        public Slot417ParametricLandingAnimator(ReelsEngine.ReelEngine reelEngine, int engineIndex, int gameSubTypeId,
            Func<List<List<int>>> viewReelsGetter, bool playLandingAfterStopPressed, int minimumLandingIconsToWin,
            int[] maxIconsOnReels, int[] iconsIds, Func<int, int, bool> isCellLanding)
            : base(reelEngine, engineIndex, gameSubTypeId, viewReelsGetter, playLandingAfterStopPressed, minimumLandingIconsToWin,
                maxIconsOnReels, iconsIds)
        {
            _isCellLanding = isCellLanding;
        }

        protected override bool IsLandingOnReel(int reelIndex)
        {
            var viewReels = ViewReels;
            if (reelIndex != 0 || viewReels == null || viewReels.Count == 0)
                return false;

            var reel = EngineIndex % viewReels.Count;
            var row = EngineIndex / viewReels.Count;
            if (row >= viewReels[reel].Count)
                return false;

            var icon = viewReels[reel][row];
            return IconsIds.Contains(icon) && (_isCellLanding == null || _isCellLanding(EngineIndex, icon)) && base.IsLandingOnReel(reel);
        }
    }
}
