/*
 * Loads the wild animations as its base does, but has them played by a HideUnderExpandedActivator,
 * which also hides whole reels under the expanded wilds. Both of the base's CreateWildActivator
 * paths call the virtual overload, so both end in this override.
 */
using System.Collections.Generic;
using Evtero.Components;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.EnvironmentComponents
{
    /// <summary>The wilds' animations (as CommonWildActivatorComponent loads them) played by a HideUnderExpandedActivator.</summary>
    public class HideUnderExpandedActivatorComponent : CommonWildActivatorComponent
    {
        protected readonly List<int> _expandedWilds;

        /// <summary>
        /// Only two arguments go to the base. So each reel gets two wild animations and every reel
        /// may hold one, unless SetWildsOnReels is called.
        /// </summary>
        public HideUnderExpandedActivatorComponent(int slotColumns, IEnumerable<IconDescr> wildIndexes, List<int> expandedWilds = null)
            : base(slotColumns, wildIndexes)
        {
            // When this is null, the activator hides only the icon under each wild and never a
            // whole reel.
            _expandedWilds = expandedWilds;
        }

        protected override IReelAnimationActivator CreateWildActivator(GameEnvironment gameEnvironment, GameComponent[][] wilds,
            GameComponent animIconHolder, IReelAnimationNameConvention nameConvention = null)
        {
            return new HideUnderExpandedActivator(wilds, gameEnvironment.ReelConfig.SymbolSize, animIconHolder, _wildIndexes,
                nameConvention ?? new WildNameConvention(), _expandedWilds);
        }
    }
}
