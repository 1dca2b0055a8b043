/*
 * Icon model that merges each icon's actions for an animation name into one parallel action and
 * stores it under that name. It doubles the action's duration for every icon index except 1 and 2,
 * and adds a repeating copy under "repeated".
 */
using System.Linq;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot96
{
    internal class SweetDoublesIconModel : RightIconModel
    {
        private readonly int[] _oneTimePlayedIcons = new[] { 1, 2 };

        public SweetDoublesIconModel(AbstractNode iconsScene, AbstractNode soundsScene, IIconNameConvention nameConvention, params string[] animationNames)
            : base(iconsScene, soundsScene, nameConvention, animationNames)
        { }

        protected override void CollectActions(GameComponent icon, string animName, int index)
        {
            var uniqeAction = icon.CollectParallelAction(animName);
            icon.RemoveAction(animName);
            icon.AddAction(animName, uniqeAction);

            if (_oneTimePlayedIcons.Contains(index) == false)
            {
                // For example, for icon 3 a 1000 ms action becomes 2000 ms, and the repeating copy
                // wraps this doubled action.
                uniqeAction.DurationInMilliseconds *= 2;
            }

            icon.AddAction("repeated", new RepeatInterval(uniqeAction, 0));
        }
    }
}
