/*
 * Plans the line win sequence for machines with long icons. Wild start actions run first, then the
 * long-icon-aware line animation and the line sound run together, then wild stop actions. The long
 * icon descriptors and their indexes are kept for the animation step.
 */
using System.Collections.Generic;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using System.Linq;

namespace ZALVETIA.Machines.Slot.LongIcons
{
    public class LongIconsActionPlanBuilder : BaseActionPlanBuilder
    {
        /// <summary>
        /// Long icon descriptors as given; they go to the line animation together with the index
        /// list.
        /// </summary>
        protected readonly List<IconDescr> _longsIcons; 
        protected readonly List<int> _longsIconsIndexes;

        public LongIconsActionPlanBuilder(ReelEngine engine, ILineModel lineModel,
            IReelsLinesObject lineRenderer, string animationName, IList<IReelAnimationActivator> anticipatorActivator,
            IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, List<IconDescr> longsIcons)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
            _longsIcons = longsIcons;

            // Index list computed once in the constructor, so each line sequence reuses it instead
            // of projecting the descriptors again.
            _longsIconsIndexes = longsIcons.Select(icon => icon.IconIndex).ToList();
        }

        protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(List<List<int>> viewReels,
            List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds,
            AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            // The three steps are added in order and run one after another, each step being a
            // parallel group.
            var actions = new List<AbstractIntervalAction>();
            actions.Add(new ParallelInterval(startWilds));
            // The line animation repeats with count 0 and runs in parallel with the line sound;
            // both the sound and the animation take blinkIterations.
            actions.Add(new ParallelInterval(
                new RepeatInterval(LongIconsLineAnimations.StartLineAnimations(engine, lineRenderer, data, animationName, config.BlinkDuration, blinkIterations, WildIcons, viewReels, wildActivator, _longsIconsIndexes, _longsIcons), 0),
                Sounds.StartLineSound(engine, data, animationName, config.BlinkDuration, blinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator)));
            actions.Add(new ParallelInterval(stopWilds));
            return actions;
        }
    }
}
