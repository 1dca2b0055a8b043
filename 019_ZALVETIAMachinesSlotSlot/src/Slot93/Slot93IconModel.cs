/*
 * Icon model that rebuilds the named actions of each icon when they are collected.
 */
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
    internal class Slot93IconModel : DefaultIconModel
    {
        private const string FlashName = "flash";

        public Slot93IconModel(GameComponent icons, GameComponent soundsScene, IIconNameConvention nameConvention,
            List<IconDescr> longIcons, params string[] animationNames) :
                base(icons, soundsScene, nameConvention, longIcons, animationNames)
        {
        }

        /// <summary>
        /// Order matters. The animName action is stored only when its duration is not negative. The
        /// anim action is always stored afterwards and overwrites repeated, so repeated ends up
        /// wrapping anim. Each key is removed before Add so Add never meets an existing entry. The
        /// flash action is stored under anticipation, and its own key is dropped.
        /// </summary>
        protected override void CollectActions(GameComponent icon, string animName, int index = -1)
        {
            var controlNode = icon as ControlNode;
            AbstractIntervalAction action = icon.CollectParallelAction(animName);
            if (action.DurationInMilliseconds >= 0)
            {
                controlNode.Actions.Remove(animName);
                controlNode.Actions.Add(animName, action);

                controlNode.Actions["repeated"] = new RepeatInterval(action, 0);
            }

            action = icon.CollectParallelAction("anim");
            controlNode.Actions.Remove("anim");
            controlNode.Actions.Add("anim", action);

            controlNode.Actions["repeated"] = new RepeatInterval(action, 0);



            action = icon.CollectParallelAction(FlashName);
            controlNode.Actions.Remove(FlashName);
            controlNode.Actions["anticipation"] = action;
        }
    }
}
