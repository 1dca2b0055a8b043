/*
 * Hooks the anticipation activator from the previous file into every reel engine of a multi-engine
 * machine and prepares the icon actions it plays. ProcessEnvironment must run before Initialize,
 * because it stores the environment that Initialize reads. The constructor list is indexed by
 * engine, so it needs at least as many entries as there are engines.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot122
{
    internal class Slot122AnticipatorIconsActivatorComponent : EnvironmentComponent
    {
        private const string ANTICIPATION_PATTERN = "anticipation";

        private const string ANIM_PATTERN = "anim";

        private const string REPEATED_PATTERN = "repeated";

        private readonly List<List<int>> _iconsIndexes;

        private MultiEngineMachineEnvironment _environment;

        public Slot122AnticipatorIconsActivatorComponent(List<List<int>> icons) : base()
        {
            _iconsIndexes = icons;
        }

        public override void ProcessEnvironment()
        {
            // This is a direct cast, so it throws if the machine environment is not multi-engine.
            _environment = (MultiEngineMachineEnvironment)MachineEnvironment;
            for (int i = 0; i < _environment.EnginesCount; i++)
            {
                var compAct = MachineEnvironment.AnticipatorActivator[i] as CompositeReelAnimationActivator;
                // Engines whose anticipator activator is not a composite get no custom activator.
                if (compAct != null)
                {
                    // Each engine's activator receives only that engine's list of icon indexes and
                    // plays the "anticipation" action.
                    var custom = new Slot122AnticipateIconsActivator(_iconsIndexes[i], _environment, ANTICIPATION_PATTERN);
                    compAct.WrapedActivators.Add(custom);
                }
            }
        }

        public override void Initialize()
        {
            for (int i = 0; i < _environment.EnginesCount; i++)
            {
                var iconModel = _environment.MultiIconModels[i];
                for (int j = 0; j < _iconsIndexes[i].Count; j++)
                {
                    // Only the animated icon variant on reel 0 is prepared, using each engine's
                    // own icon model.
                    var icon = iconModel.Icon(_iconsIndexes[i][j], true, 0);

                    if (icon != null)
                    {
                        CollectWinLineActions(icon, string.Empty);
                        CollectScatterActions(icon, ANTICIPATION_PATTERN);
                    }
                }
            }
        }

        /// <summary>
        /// Combines the icon's "anim" actions into one parallel action and stores it under the
        /// given name, which is the empty string here. It also stores a RepeatInterval of that
        /// action with a count argument of 0 under "repeated". Each name is removed first, so that
        /// the new action replaces any existing one.
        /// </summary>
        private void CollectWinLineActions(GameComponent icon, string animationName)
        {
            var winLineAct = icon.CollectParallelAction(ANIM_PATTERN);
            icon.RemoveAction(animationName);
            icon.AddAction(animationName, winLineAct);

            icon.RemoveAction(REPEATED_PATTERN);
            icon.AddAction(REPEATED_PATTERN, new RepeatInterval(winLineAct, 0));
        }

        /// <summary>
        /// Replaces the actions matching the anticipation name with a single parallel action under
        /// that same name, which the activator later looks up for playing and for its duration.
        /// </summary>
        private void CollectScatterActions(GameComponent icon, string antisipationName)
        {
            AbstractIntervalAction antAction = icon.CollectParallelAction(antisipationName);
            icon.RemoveAction(antisipationName);
            icon.AddAction(antisipationName, antAction);
        }
    }
}
