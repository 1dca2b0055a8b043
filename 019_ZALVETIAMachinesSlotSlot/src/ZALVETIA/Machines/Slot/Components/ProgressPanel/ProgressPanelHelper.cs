using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Entities;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.Components.ProgressPanel
{
    /// <summary>What the progress panels and their bonuses do on the reels: an icon's animation and the anticipations.</summary>
    public static class ProgressPanelHelper
    {
        /// <summary>The stopped icon's sound and default animation, waited out for that animation's length.</summary>
        public static AbstractIntervalAction GetStartIconAction(GameEnvironment environment, Entity entity)
        {
            return GetStartIconAction(environment, environment.ReelEngine, entity);
        }

        /// <summary>As GetStartIconAction, for the icon stopped on the engine of that index (a slot of several engines).</summary>
        public static AbstractIntervalAction GetStartIconAction(MultiEngineMachineEnvironment environment, int engineIndex, Entity entity)
        {
            return GetStartIconAction(environment, environment.MultiReelEngines.ReelEngines[engineIndex], entity);
        }

        private static AbstractIntervalAction GetStartIconAction(GameEnvironment environment, ReelEngine reelEngine, Entity entity)
        {
            var drawableIndex = reelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            var icon = entity.Get<int>(drawableIndex);
            var duration = environment.IconModel.Icon(icon, true).GetActions()[string.Empty].DurationInMilliseconds;
            var sound = environment.IconModel.GetIconSound(icon);
            return new SequenceInterval(
                new FuncIntervalAction(() => sound?.Play()),
                new FuncIntervalAction(() => reelEngine.StartAnimation(entity, string.Empty)),
                new EmptyIntervalAction(duration));
        }

        /// <summary>The icon's default animation (as GetStartIconAction starts it) stopped.</summary>
        public static AbstractIntervalAction StopIconAction(GameEnvironment environment, Entity entity)
        {
            return new FuncIntervalAction(() => environment.ReelEngine.StopAnimation(entity, string.Empty));
        }

        /// <summary>Every anticipation stopped on every reel (each anticipator with its own index, as the reels' stop plan stops them).</summary>
        public static void StopAnticipators(GameEnvironment environment)
        {
            var activators = (environment as MachineEnvironment)?.AnticipatorActivator ?? environment.AnticipatorActivator;
            if (activators == null)
            {
                return;
            }
            for (var anticipation = 0; anticipation < activators.Count; anticipation++)
            {
                for (var reel = 0; reel < environment.ReelEngine.ReelConfig.ReelCount; reel++)
                {
                    activators[anticipation].Stop(reel, anticipation, -1, -1);
                }
            }
        }
    }
}
