/*
 * Hides the stopped reel symbol under a wild animation while it plays and shows it again when it
 * stops. OnStarted hides the matching symbol only for icons listed as expanded wilds, while
 * OnStoped shows the matching symbol for any icon. Both find the symbol with GetWildEntity, which
 * compares drawable indexes with iconIndex - 1.
 */
using System.Collections.Generic;

using Evtero;
using Evtero.Components;
using Evtero.Entities;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;

using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Slot.Slot.Slot117
{
    internal class Slot117HideUnderExpandedActivator : HideUnderExpandedActivator
    {
        public Slot117HideUnderExpandedActivator(
            GameComponent[][] wilds,
            Vector2D symbolSize,
            AbstractNode animIconHolder,
            IEnumerable<IconDescr> wildIndexes,
            IReelAnimationNameConvention nameConvention,
            List<int> expandedWilds) : base(wilds, symbolSize, animIconHolder, wildIndexes, nameConvention, expandedWilds)
        {
        }

        protected override void OnStarted(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            var wildEntity = this.GetWildEntity(reelNum, iconIndex);
            // The expanded-wilds list holds drawable indexes, so iconIndex is shifted down by one;
            // a null list means nothing is hidden.
            if (wildEntity != null && _expandedWilds != null && _expandedWilds.Contains(iconIndex - 1))
            {
                Engine.SetVisible(wildEntity, false);
            }
        }

        protected override void OnStoped(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            var wildEntity = this.GetWildEntity(reelNum, iconIndex);
            if (wildEntity != null)
            {
                Engine.SetVisible(wildEntity, true);
            }
        }

        /// <summary>
        /// Checks each line of the reel from the top and returns the first stopped entity whose
        /// drawable index equals iconIndex - 1; null entities fail the comparison, and null is
        /// returned when no line matches.
        /// </summary>
        private Entity GetWildEntity(int reelNum, int iconIndex)
        {
            for (int lineNum = 0; lineNum < Engine.ReelConfig.LineCount; lineNum++)
            {
                var entity = Engine.GetStopedEntity(reelNum, lineNum);
                if (entity?.Get<int>(Engine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex)) == (iconIndex - 1))
                    return entity;
            }
            return null;
        }
    }
}
