using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.EnvironmentComponents
{
    /// <summary>
    /// A wild activator that hides the icon under a playing wild (as HideIconUnderWildActivator does) and,
    /// for an expanded wild (an icon of the expanded wilds' list), every icon stopped on its reel, shown
    /// again when the wild stops.
    /// </summary>
    public class HideUnderExpandedActivator : HideIconUnderWildActivator
    {
        protected readonly List<int> _expandedWilds;

        public HideUnderExpandedActivator(GameComponent[][] wilds, Vector2D symbolSize, GameComponent animIconHolder,
            IEnumerable<IconDescr> wildIndexes, IReelAnimationNameConvention nameConvention, List<int> expandedWilds)
            : base(wilds, symbolSize, animIconHolder, wildIndexes, nameConvention)
        {
            _expandedWilds = expandedWilds;
        }

        protected override void OnStarted(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            base.OnStarted(reelNum, iconPosition, iconIndex, animationNum);
            SetReelVisible(reelNum, iconIndex, false);
        }

        protected override void OnStoped(int reelNum, int iconPosition, int iconIndex, int animationNum)
        {
            base.OnStoped(reelNum, iconPosition, iconIndex, animationNum);
            SetReelVisible(reelNum, iconIndex, true);
        }

        private void SetReelVisible(int reelNum, int iconIndex, bool visible)
        {
            if (_expandedWilds == null || !_expandedWilds.Contains(iconIndex))
            {
                return;
            }

            for (var line = 0; line < Engine.ReelConfig.LineCount; line++)
            {
                var entity = Engine.GetStopedEntity(reelNum, line);
                if (entity != null)
                {
                    Engine.SetVisible(entity, visible);
                }
            }
        }
    }
}
