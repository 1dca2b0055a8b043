/*
 * Extends the default icon model by building four named animations on the grill master animated
 * icon from actions collected in its first child, and registers each on that icon under its
 * pattern name.
 */
using System.Collections.Generic;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot85
{
    internal class KingOfGrillIconModel : DefaultIconModel
    {
        public KingOfGrillIconModel(GameComponent icons, GameComponent soundsScene, IIconNameConvention nameConvention
            , List<IconDescr> longIcons, params string[] animationNames)
            : base(icons, soundsScene, nameConvention, longIcons, animationNames)
        {
            // Relies on the base constructor having filled animIcons and on this entry having at
            // least one child.
            var animIcon = animIcons[KingOfGrillConstants.GRILL_MASTER_ANIMATION_INDEX] as AbstractNode;
            var icon = animIcon.Children[0];
            CollectAnimation(icon, animIcon, KingOfGrillConstants.STEAK_PATTERN);
            CollectAnimation(icon, animIcon, KingOfGrillConstants.SAUSAGE_PATTERN);
            CollectAnimation(icon, animIcon, KingOfGrillConstants.ROCKET_PATTERN);
            CollectAnimation(icon, animIcon, KingOfGrillConstants.STATIC_PATTERN, true);
        }

        private static void CollectAnimation(AbstractNode icon, AbstractNode animIcon, string animName, bool isCycled = false)
        {
            var action = icon.CollectParallelAction(animName);
            if (isCycled)
            {
                // Only the static pattern is cycled; it is wrapped in a RepeatInterval with count
                // 0, while the other three are added as collected.
                animIcon.AddAction(animName, new Evtero.Actions.Interval.RepeatInterval(action, 0));
            }
            else
            {
                animIcon.AddAction(animName, action);
            }
        }
    }
}
