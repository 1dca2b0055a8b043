/*
 * Icon model that, after the default setup, registers six named animations on animated icon entry
 * 15. Each animation is built from the parallel actions its first child collects under that name.
 * Only static_anim is wrapped to repeat, and the rest play once.
 */
using ZALVETIA.Machines.Slot.Footer;
using Evtero.Components;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using ReelsEngine;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot83 {
    class MagicShowIconModel : DefaultIconModel {
        public MagicShowIconModel(GameComponent icons, GameComponent soundsScene, IIconNameConvention nameConvention, List<IconDescr> longIcons, params string[] animationNames)
            : base(icons, soundsScene, nameConvention, longIcons, animationNames) {
            // Entry 15 must be a ControlNode with at least one child, otherwise the next line
            // throws.
            var iconInt = animIcons[15] as ControlNode;
            var icon = (iconInt.Children[0] as ControlNode);
            CollectAnimation(icon, iconInt, "twink", false);
            CollectAnimation(icon, iconInt, "drop_0", false);
            CollectAnimation(icon, iconInt, "drop_2", false);
            CollectAnimation(icon, iconInt, "default", false);
            CollectAnimation(icon, iconInt, "final_anim", false);
            CollectAnimation(icon, iconInt, "static_anim", true);
        }

        static void CollectAnimation(ControlNode icon, ControlNode animIcon, string animName, bool isCycled = false) {
            // The action is gathered from the child but stored on the parent under the same name.
            var action = icon.CollectParallelAction(animName);
            if (isCycled) {
                animIcon.Actions.Add(animName, new RepeatInterval(action, 0));
            } else {
                animIcon.Actions.Add(animName, action);
            }
        }
    }
}
