/*
 * Prepares the animations of each listed icon for anticipation and win play. Initialize looks up
 * each index in the game environment's icon model and builds two parallel actions from the icon's
 * own animations: one from the "anticipation" animations and one from the "anim" animations. The
 * anticipation action is stored twice, once as a single run and once wrapped to repeat.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot113;
using Evtero.Actions.Interval;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot113
{
    class Slot113AnticipatorIconComponent : SlotComponent
    {
        private readonly IList<int> _iconIndexes;

        public Slot113AnticipatorIconComponent(IList<int> iconIndexes)
        {
            _iconIndexes = iconIndexes;
        }

        public override void Initialize()
        {
            foreach (var iconIndex in _iconIndexes)
            {
                var icon = (MachineEnvironment as GameEnvironment).IconModel.Icon(iconIndex) as SceneObject;

                CollectAnticipationActions(icon, "anticipation");

                CollectWinActions(icon, "anim");

            }
        }

        private void CollectAnticipationActions(SceneObject icon, string animationName)
        {
            var action = BuildersHelper.CollectParallelAction(icon, animationName);

            // Removing before adding means each key holds only the newly built action. The same
            // action object is stored under the empty key and, inside a RepeatInterval, under
            // "repeated".
            icon.Actions.Remove(string.Empty);
            icon.Actions.Add(string.Empty, action);

            icon.Actions.Remove("repeated" );
            icon.Actions.Add("repeated" , new RepeatInterval(action));
        }


        private void CollectWinActions(SceneObject icon, string animationName)
        {
            var action = BuildersHelper.CollectParallelAction(icon, animationName);

            icon.Actions.Remove(animationName);
            icon.Actions.Add(animationName, action);
        }
    }
}
