/*
 * Decides which of a reel's wild components plays for a given wild position and otherwise relies
 * on AdvancedWildActivator. Both constructors pass their arguments to the base class unchanged.
 */
using Evtero;
using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot76
{
    internal class Slot76WildActivator : AdvancedWildActivator
    {
        #region Constructor
        public Slot76WildActivator(GameComponent[][] wilds, IReelAnimationNameConvention nameConvention, IEnumerable<IconDescr> wildIndexes)
            : base(wilds, nameConvention, wildIndexes) { }

        public Slot76WildActivator(GameComponent[][] wilds,
                          Vector2D symbolSize,
                          SceneObject animIconHolder,
                          IEnumerable<IconDescr> wildIndexes,
                          IReelAnimationNameConvention nameConvention) : base(
                              wilds,
                              symbolSize,
                              animIconHolder,
                              wildIndexes,
                              nameConvention)
        {
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Maps the block's top position to a component index. A position of 2 or more picks
        /// component 2, a position of 1 picks component 0, and 0 or below (a block extending above
        /// the view) picks 1. An index beyond the array falls back to 0: for example, position -1
        /// with a single component gives 0.
        /// </summary>
        protected override int GetWildIndex(GameComponent[] wilds, int iconIndex, int iconPosition)
        {
            var index = iconPosition >= 2 ? 2
                        : iconPosition > 0 ? 0
                            : 1;

            if (index < wilds.Length)
                return index;

            return 0;
        }
        #endregion
    }
}
