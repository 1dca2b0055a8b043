/*
 * Sets up an anticipation highlight for one icon index and rebuilds that icon's actions.
 * ProcessEnvironment adds an AnticipateIconActivator that uses the "anticipation" animation to the
 * first anticipator activator, but only when that activator is a composite. Initialize takes the
 * icon as it is on reel 0. It stores the action gathered for "anim" under the empty name and a
 * repeating copy of it under "repeated", and it regathers the "anticipation" actions under their
 * own name.
 */
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using System.Linq;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
    internal class AnticipatorIconActivatorComponent : EnvironmentComponent
    {
        private const string ANTICIPATION_PATTERN = "anticipation";
        private const string ANIM_PATTERN = "anim";
        private const string REPEATED_PATTERN = "repeated";
        private readonly int _iconIndex;

        public AnticipatorIconActivatorComponent(int iconIndex)
        {
            _iconIndex = iconIndex;
        }

        public override void ProcessEnvironment()
        {
            // First throws when the environment has no anticipator activators; if the first
            // activator is not a composite, no highlight is added.
            var iconActivator = MachineEnvironment.AnticipatorActivator.First() as CompositeReelAnimationActivator;

            if(iconActivator != null)
            {
                var specificAnticipator = new AnticipateIconActivator(_iconIndex, MachineEnvironment, ANTICIPATION_PATTERN);
                iconActivator.WrapedActivators.Add(specificAnticipator);
            }
        }

        public override void Initialize()
        {
            var icon = MachineEnvironment.IconModel.Icon(_iconIndex, true, 0);

            CollectWinLineActions(icon, string.Empty);
            CollectScatterActions(icon, ANTICIPATION_PATTERN);
        }

        private void CollectWinLineActions(GameComponent icon, string animationName)
        {
            var uniqeAction = icon.CollectParallelAction(ANIM_PATTERN);
            // The old entry is removed before the gathered action is added, so the name ends up
            // holding just the new action.
            icon.RemoveAction(animationName);
            icon.AddAction(animationName, uniqeAction);

            icon.RemoveAction(REPEATED_PATTERN);
            icon.AddAction(REPEATED_PATTERN, new RepeatInterval(uniqeAction, 0));
        }

        private void CollectScatterActions(GameComponent icon, string antisipationName)
        {
            var uniqeAction = icon.CollectParallelAction(antisipationName);
            icon.RemoveAction(antisipationName);
            icon.AddAction(antisipationName, uniqeAction);
        }
    }
}
