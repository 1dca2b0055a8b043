/*
 * Hides the stopped reel symbol under a wild while its animation plays and shows it again on stop.
 * All selection and event logic stays in the base activator, and this class only adds the
 * OnStarted and OnStoped hooks. Engine must be set before Start or Stop reaches them.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.Entities;

namespace ReelsEngine
{
    public class HideIconUnderWildActivator : AdvancedWildActivator
    {
        public HideIconUnderWildActivator(GameComponent[][] wilds, IReelAnimationNameConvention nameConvention, IEnumerable<IconDescr> wildIndexes) :
            base(wilds, nameConvention, wildIndexes)
        {
        }

        public HideIconUnderWildActivator(GameComponent[][] wilds, Vector2D symbolSize, GameComponent animIconHolder, IEnumerable<IconDescr> wildIndexes, IReelAnimationNameConvention nameConvention) :
            base(wilds, symbolSize, animIconHolder, wildIndexes, nameConvention)
        {
        }

        /// <summary>
        /// Finds the stopped entity at that reel and row through Engine and toggles its visibility;
        /// it does nothing when no entity is there.
        /// </summary>
        private void SetVisible(int reelIndex, int iconPosition, bool visible)
        {
            Entity entity = Engine.GetStopedEntity(reelIndex, iconPosition);
            if (entity != null)
            {
                this.Engine.SetVisible(entity, visible);
            }
        }

        /// <summary>
        /// Runs only after the base Start passed its guards, so non-wild icons stay visible.
        /// </summary>
        protected override void OnStarted(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            base.OnStarted(reelNum, iconPosition, iconIndex, animationNum);
            SetVisible(reelNum, iconPosition, false);
        }

        /// <summary>
        /// Restores the symbol hidden in OnStarted for the same reel and position.
        /// </summary>
        protected override void OnStoped(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            base.OnStoped(reelNum, iconPosition, iconIndex, animationNum);
            SetVisible(reelNum, iconPosition, true);
        }
    }
}
