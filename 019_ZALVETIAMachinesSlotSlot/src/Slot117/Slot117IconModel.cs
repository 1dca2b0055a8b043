/*
 * Registers named animation actions for three animated icons on top of the default icon model. For
 * anim icons 16, 17 and 1, the constructor gathers from each icon's first child node the actions
 * wild0 to wild2, collapse_0 to collapse_2, default and a few icon-specific ones. It stores each
 * one on the anim icon under the same name. The wild and collapse names match those
 * ScatterSelectorComponent reads durations from.
 */
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Scene.V3;

using ReelsEngine;
using ReelsEngine.BaseGame;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot117
{
    internal class Slot117IconModel : DefaultIconModel
    {
        public Slot117IconModel(
            GameComponent icons, 
            GameComponent soundsScene,
            IIconNameConvention nameConvention, 
            System.Collections.Generic.List<ReelsEngine.IconDescr> longIcons,
            params string[] animationNames)
            : base(icons, soundsScene, nameConvention, longIcons, animationNames)
        {
            // SUPER WILD (x2)
            var wild2AnimIcon = animIcons[16] as ControlNode;
            // Actions are gathered from this child node but registered on the anim icon itself;
            // both nodes are obtained with as casts.
            var wild2Icon = wild2AnimIcon.Children[0] as ControlNode;
            for (int i = 0; i < 3; i++)
            {
                CollectAnimation(wild2Icon, wild2AnimIcon, string.Format("collapse_{0}", i));
                CollectAnimation(wild2Icon, wild2AnimIcon, string.Format("wild{0}", i));
            }

            CollectAnimation(wild2Icon, wild2AnimIcon, "default");
            CollectAnimation(wild2Icon, wild2AnimIcon, "lips");
            CollectAnimation(wild2Icon, wild2AnimIcon, "transform");
            // Only cycle repeats on icon 16; icon 17 has no repeated action, and icon 1 repeats
            // empty and cycle.
            CollectAnimation(wild2Icon, wild2AnimIcon, "cycle", true);

            // SUPER WILD (x3)
            var wild3AnimIcon = animIcons[17] as ControlNode;
            var wild3Icon = wild3AnimIcon.Children[0] as ControlNode;
            CollectAnimation(wild3Icon, wild3AnimIcon, "default");
            CollectAnimation(wild3Icon, wild3AnimIcon, "land");
            CollectAnimation(wild3Icon, wild3AnimIcon, "stars");
            for (int i = 0; i < 3; i++)
            {
                CollectAnimation(wild3Icon, wild3AnimIcon, string.Format("collapse_{0}", i));
                CollectAnimation(wild3Icon, wild3AnimIcon, string.Format("wild{0}", i));
            }

            //скаттер
            var scatterAnimIcon = animIcons[1] as ControlNode;
            var scatterIcon = scatterAnimIcon.Children[0] as ControlNode;
            for (int i = 0; i < 3; i++)
            {
                CollectAnimation(scatterIcon, scatterAnimIcon, string.Format("collapse_{0}", i));
                CollectAnimation(scatterIcon, scatterAnimIcon, string.Format("wild{0}", i));
            }

            CollectAnimation(scatterIcon, scatterAnimIcon, "default");
            CollectAnimation(scatterIcon, scatterAnimIcon, "empty", true);
            CollectAnimation(scatterIcon, scatterAnimIcon, "cycle", true);
        }

        /// <summary>
        /// Gathers the parallel action of the given name from the icon node and adds it to the anim
        /// icon under that name, wrapped in RepeatInterval when isCycled is set.
        /// </summary>
        private static void CollectAnimation(ControlNode icon, ControlNode animIcon, string animName, bool isCycled = false)
        {
            var parallelAction = icon.CollectParallelAction(animName);
            if (isCycled)
            {
                animIcon.Actions.Add(animName, new RepeatInterval(parallelAction));
            }
            else
            {
                animIcon.Actions.Add(animName, parallelAction);
            }
        }
    }
}
