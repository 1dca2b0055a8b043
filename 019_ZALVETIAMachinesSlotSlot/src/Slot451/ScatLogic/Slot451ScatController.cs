/*
 * Builds the animation actions that fly scatter icons from the reels to their bowls. Scatter
 * positions come from the icons provider grouped by icon id; within a group the icons' fly
 * animations run together, then the hit for that id's bowl tag follows, and all groups play in
 * parallel. The plain variants pass each icon straight to an animation factory, while the
 * multiplier variants also find the reel engine holding the icon and replace a blue scatter with
 * multiplier by the plain blue scatter id on the stopped reel. Each build reads the spin model
 * current when it is called.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.BowlProgression;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot451.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot451.Model;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Entities;
using Evtero.Ext;
using ReelsEngine.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.ScatLogic
{
    public class Slot451ScatController
    {
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly Slot451ReelEngineProvider _reelEngineProvider;
        private readonly Slot451ScatterConfig _scatterConfig;
        private readonly Slot451ScatIconsProvider _scatIconsProvider;
        private readonly Slot451ScatAnimationController _animationController;
        private readonly IResponseProvider<Slot451MaasSpinModel> _spinModel;
        private readonly BowlAggregationController _bowlAggregationController;

        public Slot451ScatController(
            Slot451ReelEngineProvider reelEngineProvider,
            Slot451ScatterConfig scatterConfig,
            Slot451ScatIconsProvider scatIconsProvider,
            Slot451ScatAnimationController animationController,
            IResponseProvider<Slot451MaasSpinModel> spinModel,
            BowlAggregationController bowlAggregationController,
            IMultiReelEngine multiReelEngine)
        {
            _reelEngineProvider = reelEngineProvider;
            _scatterConfig = scatterConfig;
            _scatIconsProvider = scatIconsProvider;
            _animationController = animationController;
            _spinModel = spinModel;
            _bowlAggregationController = bowlAggregationController;
            _multiReelEngine = multiReelEngine;
        }

        public AbstractIntervalAction GetSingleFlyAction()
        {
            return CreateFlyAction(_animationController.GetSingleFlyAnimation);
        }

        public AbstractIntervalAction GetDoubleFlyAction()
        {
            return CreateFlyAction(_animationController.GetDoubleFlyAnimation);
        }

        public AbstractIntervalAction GetDoubleFlyActionWithMultiplier()
        {
            return CreateFlyActionWithMultiplier(iconIndex =>
            {
                // Double layout: the engine is picked per icon from its reel index.
                var reelEngine = _reelEngineProvider.GetDoubleReelEngine(iconIndex.Reel);
                return ProcessFlyActionWithMultiplier(iconIndex, reelEngine, _animationController.GetDoubleFlyAnimationWithMultiplier);
            });
        }

        public AbstractIntervalAction GetSingleFlyActionWithMultiplier()
        {
            return CreateFlyActionWithMultiplier(iconIndex =>
            {
                // Single layout: every icon uses the one single reel engine.
                var reelEngine = _reelEngineProvider.GetSingleReelEngine();
                return ProcessFlyActionWithMultiplier(iconIndex, reelEngine, _animationController.GetSingleFlyAnimationWithMultiplier);
            });
        }

        /// <summary>
        /// Same grouping as CreateFlyAction, but each icon goes through processFlyAction; because
        /// ToList runs it at once, any change it makes to reel entities happens while the action is
        /// built, before anything plays.
        /// </summary>
        private AbstractIntervalAction CreateFlyActionWithMultiplier(Func<IconIndex, AbstractIntervalAction> processFlyAction)
        {
            var scatIconsById = _scatIconsProvider.GetScatIconsById();
            // With no scatters in view an empty action is returned, so callers can always run the
            // result.
            if (scatIconsById.IsNullOrEmpty())
            {
                return new EmptyIntervalAction();
            }

            var actions = new List<AbstractIntervalAction>();
            foreach (var scatIconsByDrawableIndexGroup in scatIconsById)
            {
                var flyActions = scatIconsByDrawableIndexGroup
                                    .Select(processFlyAction)
                                    .ToList();

                // Each icon id found must have an entry in BowlsTagByIconId; the bowl hit starts
                // only after every fly animation of its group has finished.
                actions.Add(new SeriesAction(
                    new ParallelInterval(flyActions),
                    _bowlAggregationController.GetHitAction(_scatterConfig.BowlsTagByIconId[scatIconsByDrawableIndexGroup.Key]))
                );
            }

            var scatActions = new ParallelInterval(actions);
            return scatActions;
        }

        private AbstractIntervalAction ProcessFlyActionWithMultiplier(IconIndex iconIndex, IReelEngine engine, Func<int,int, AbstractIntervalAction> getAnimationAction)
        {
            // The view coordinates are converted into the engine's own reel and line before the
            // stopped entity is looked up, while the animation still gets the original view
            // coordinates.
            var flyingIndex = _reelEngineProvider.ConvertIconIndex(iconIndex);
            var flyAnimation = getAnimationAction.Invoke(iconIndex.DrawableIndex, _spinModel.Current.ViewReels.GetPosition(iconIndex.Reel, iconIndex.Line));
            
            // Only the blue scatter with multiplier id is changed; every other icon just gets its
            // animation.
            if (_scatterConfig.BlueScatWithMultId != iconIndex.DrawableIndex)
            {
                return flyAnimation;
            }

            var stopedScatter = engine.GetStopedEntity(flyingIndex.Reel, flyingIndex.Line);
            var drawableIndex = engine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            // Writes BlueScatId into the entity's drawable-index component, found by name in the
            // engine's entity store, so the stopped reel holds BlueScatId from then on.
            stopedScatter.Set(drawableIndex, _scatterConfig.BlueScatId);

            return flyAnimation;
        }

        /// <summary>
        /// Example: two icons of id A and one of id B give two series, A's two flights in parallel
        /// then A's bowl hit, and B's flight then B's hit, with both series running at the same
        /// time.
        /// </summary>
        private AbstractIntervalAction CreateFlyAction(Func<int,int,AbstractIntervalAction> getAnimationAction)
        {
            var scatIconsById = _scatIconsProvider.GetScatIconsById();
            if (scatIconsById.IsNullOrEmpty())
            {
                return new EmptyIntervalAction();
            }

            var actions = new List<AbstractIntervalAction>();
            foreach (var scatIconsByDrawableIndexGroup in scatIconsById)
            {
                var flyActions = scatIconsByDrawableIndexGroup
                                .Select(iconIndex => getAnimationAction.Invoke(iconIndex.DrawableIndex, _spinModel.Current.ViewReels.GetPosition(iconIndex.Reel, iconIndex.Line)))
                                .ToList();

                actions.Add(new SeriesAction(
                    new ParallelInterval(flyActions),
                    _bowlAggregationController.GetHitAction(_scatterConfig.BowlsTagByIconId[scatIconsByDrawableIndexGroup.Key]))
                );
            }

            var scatActions = new ParallelInterval(actions);
            return scatActions;
        }
    }
}
