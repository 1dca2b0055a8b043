/*
 * Extends the long-icon action plan builder so that the free-spins, scatter and bonus win-line
 * animations each run in parallel with an extra animation from the ordinary wilds component. Each
 * override builds the base animation with unchanged arguments. It then wraps that animation in a
 * ParallelInterval together with AdditionalAnimation. The wilds component is shared state, and its
 * IsWin flag and Animation are read at the moment each Build call runs, so the component must
 * already reflect the current spin when the plan is built.
 */
using System.Collections.Generic;
using ContentSystem.Scenes;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.LongIcons;
using ZALVETIA.Machines.Slot.Slot.Slot92.Wilds;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot92
{
    internal class BeerFestActionPlanBuilder : LongIconsActionPlanBuilder
    {
        /// <summary>
        /// This is the instance passed in by the component. The builder only reads IsWin and
        /// Animation from it and never changes it.
        /// </summary>
        private readonly BeerFestOrdinaryWildsComponent _ordinaryWildsComponent;

        public BeerFestActionPlanBuilder(ReelEngine engine,
                                         ILineModel lineModel,
                                         IReelsLinesObject lineRenderer,
                                         string animationName,
                                         IList<IReelAnimationActivator> anticipatorActivator,
                                         IReelAnimationActivator wildActivator,
                                         IReelAnimationActivator featureActivator,
                                         List<IconDescr> wildIcons,
                                         IWildEnumerator wildEnumerator,
                                         List<IconDescr> longsIcons,
                                         BeerFestOrdinaryWildsComponent ordinaryWildsComponent)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator, longsIcons)
        {
            _ordinaryWildsComponent = ordinaryWildsComponent;
        }

        /// <summary>
        /// Evaluated again on every access. When the wilds component reports no win, a zero-length
        /// EmptyIntervalAction is returned, so the ParallelInterval still gets a valid first child
        /// and only the base animation has any length.
        /// </summary>
        private AbstractIntervalAction AdditionalAnimation => _ordinaryWildsComponent.IsWin ?
                                                                _ordinaryWildsComponent.Animation :
                                                                new EmptyIntervalAction(0);

        /// <summary>
        /// Base arguments pass through untouched and only the result is wrapped, so changes to how
        /// the lines themselves animate belong in the base builder.
        /// </summary>
        public override AbstractIntervalAction BuildFreeSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            return new ParallelInterval(AdditionalAnimation,
                                        base.BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds));
        }

        /// <summary>
        /// Same wrapping as the free-spins case. The anticipation config goes only to the base
        /// builder, and the wilds animation does not use it.
        /// </summary>
        public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines,
                                                                   List<List<int>> viewReels,
                                                                   ISpinConfig config,
                                                                   IAnticipationConfig anticipatorConfig,
                                                                   IReelSoundModel sounds)
        {
            return new ParallelInterval(AdditionalAnimation,
                                        base.BuildScatterLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds));
        }

        /// <summary>
        /// Same wrapping again. Here the base builds the bonus line animation and the wilds
        /// animation runs beside it.
        /// </summary>
        public override AbstractIntervalAction BuildBonusLineAnimation(List<Line> winLines,
                                                                        List<List<int>> viewReels,
                                                                        ISpinConfig config,
                                                                        IAnticipationConfig anticipatorConfig,
                                                                        IReelSoundModel sounds)
        {
            return new ParallelInterval(AdditionalAnimation,
                                        base.BuildBonusLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds));
        }
    }
}
