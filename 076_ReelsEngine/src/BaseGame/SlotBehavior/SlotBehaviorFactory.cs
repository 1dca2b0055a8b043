/*
 * Builds and caches one SlotBehavior per supported SlotBehaviorDescription. Each behavior is wired
 * to the environment's action plan builder, the game config's spin and anticipation settings, and
 * a sound model. Everything is built in the constructor, which reads the builder and both sound
 * models from the GameEnvironment at that moment, so those must be set first. Afterwards,
 * CreateBehavior hands out the cached instances.
 */
using System;
using System.Collections.Generic;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;

namespace ReelsEngine.BaseGame.SlotBehavior
{
    public class SlotBehaviorFactory
    {
		protected GameEnvironment _environmentCreator;

        protected IGameConfig _gameConfig;

        protected BaseActionPlanBuilder _actionPlanBuilder;

        protected Dictionary<SlotBehaviorDescription, ISlotBehavior> _behaviors;

		public SlotBehaviorFactory(GameEnvironment environmentCreator, IGameConfig gameConfig)
		{
            _environmentCreator = environmentCreator;
            // A builder that is unset, or is not a BaseActionPlanBuilder, gives null here.
            // RegisterActionPlans then throws while binding the builder's methods as delegates.
            _actionPlanBuilder = _environmentCreator.GetActionPlanBuilder<BaseActionPlanBuilder>();

            _gameConfig = gameConfig;

            _behaviors = new Dictionary<SlotBehaviorDescription, ISlotBehavior>();

            RegisterActionPlans();
		}

        /// <summary>
        /// Adapts a five-argument after-spin method to the four-argument shape SlotBehavior takes,
        /// by fixing the anticipation config argument. That config is captured when this method is
        /// called. The start and stop lambdas below, by contrast, read
        /// _gameConfig.AnticipationConfig each time they run.
        /// </summary>
        protected Func< List<Line>, List<List<int>>, ISpinConfig, IReelSoundModel, AbstractIntervalAction>
            ClosureAnticipationConfig(
                Func<List<Line>, List<List<int>>, ISpinConfig, IAnticipationConfig, IReelSoundModel,
                    AbstractIntervalAction> afterSpin, IAnticipationConfig config)
        {
            return
                (List<Line> line, List<List<int>> reels, ISpinConfig cfg, IReelSoundModel snd) => afterSpin.Invoke(line, reels, cfg, config, snd);
        }

		/// <summary>
		/// Uses the indexer rather than Add, so running this again replaces entries instead of
		/// throwing. Spin configs and sound models are read now and fixed in each SlotBehavior. The
		/// start and stop lambdas go through the _actionPlanBuilder field and _gameConfig on each
		/// call. Method-group delegates such as BuildRegularLineAnimation stay bound to the builder
		/// instance present at this point.
		/// </summary>
		protected void RegisterActionPlans()
		{
		    _behaviors[SlotBehaviorDescription.RegularSpinExpandingWild] = new SlotBehavior(
				(ISpinConfig cfg, IReelSoundModel snd) =>
                { 
                    return _actionPlanBuilder.BuildStartSpinPlan(cfg, snd, _gameConfig.AnticipationConfig); 
                },
				(List<List<int>> viewReels, ISpinConfig spinConfig, IReelSoundModel sounds) => 
                { 
                    return _actionPlanBuilder.CheckAnticipationsBehavior(viewReels, _gameConfig.AnticipationConfig, spinConfig, sounds); 
                },
				_actionPlanBuilder.BuildRegularLineAnimation,
				_gameConfig.RegularSpinConfig, 
				_environmentCreator.RegularSpinSoundModel
		    );

            // Differs from the regular entry in its stop step, which uses StopFreeSpinBehavior
            // instead of CheckAnticipationsBehavior, and in using the free-spin line animation,
            // config and sounds.
            _behaviors[SlotBehaviorDescription.FreeSpinExpandingWild] = new SlotBehavior(
				(ISpinConfig cfg, IReelSoundModel snd) =>
                { 
                    return _actionPlanBuilder.BuildStartSpinPlan(cfg, snd, _gameConfig.AnticipationConfig); 
                },
                (List<List<int>> viewReels, ISpinConfig spinConfig, IReelSoundModel sounds) =>
                { 
                    return _actionPlanBuilder.StopFreeSpinBehavior(viewReels, _gameConfig.AnticipationConfig, spinConfig, sounds);
                },
				_actionPlanBuilder.BuildFreeSpinsLineAnimation,
				_gameConfig.FreeSpinConfig, 
				_environmentCreator.FreeSpinSoundModel
		    );

            // Re-spins use the auto-spin line animation and free-spin config but keep the regular
            // sounds. The expanding-wild variant below differs only in taking the free-spin sound
            // model.
            _behaviors[SlotBehaviorDescription.ReSpinNormalWild] = new SlotBehavior(
				(ISpinConfig cfg, IReelSoundModel snd) =>
                { 
                    return _actionPlanBuilder.BuildStartSpinPlan(cfg, snd, _gameConfig.AnticipationConfig); 
                },
				(List<List<int>> viewReels, ISpinConfig spinConfig, IReelSoundModel sounds) => 
                { 
                    return _actionPlanBuilder.CheckAnticipationsBehavior(viewReels, _gameConfig.AnticipationConfig, spinConfig, sounds); 
                },
				_actionPlanBuilder.BuildAutoSpinsLineAnimation,
				_gameConfig.FreeSpinConfig, 
				_environmentCreator.RegularSpinSoundModel
		    );

            _behaviors[SlotBehaviorDescription.ReSpinExpandingWild] = new SlotBehavior(
				(ISpinConfig cfg, IReelSoundModel snd) =>
                { 
                    return _actionPlanBuilder.BuildStartSpinPlan(cfg, snd, _gameConfig.AnticipationConfig); 
                },
				(List<List<int>> viewReels, ISpinConfig spinConfig, IReelSoundModel sounds) => 
                { 
                    return _actionPlanBuilder.CheckAnticipationsBehavior(viewReels, _gameConfig.AnticipationConfig, spinConfig, sounds); 
                },
				_actionPlanBuilder.BuildAutoSpinsLineAnimation,
				_gameConfig.FreeSpinConfig, 
				_environmentCreator.FreeSpinSoundModel
		    );

		    // Built the same way as ReSpinExpandingWild, yet it is a separate instance under its
		    // own key.
		    _behaviors[SlotBehaviorDescription.AutoSpinExpandingWild] = new SlotBehavior(
				(ISpinConfig cfg, IReelSoundModel snd) => {
                    return _actionPlanBuilder.BuildStartSpinPlan(cfg, snd, _gameConfig.AnticipationConfig);
                },
				(List<List<int>> viewReels, ISpinConfig spinConfig, IReelSoundModel sounds) => 
                { 
                    return _actionPlanBuilder.CheckAnticipationsBehavior(viewReels, _gameConfig.AnticipationConfig, spinConfig, sounds); 
                },
				_actionPlanBuilder.BuildAutoSpinsLineAnimation,
				_gameConfig.FreeSpinConfig, 
                _environmentCreator.FreeSpinSoundModel
		    );

		    // BuildScatterLineAnimation is virtual, so when the environment's builder is a
		    // ScatterActionPlanBuilder this delegate reaches its override. That override plays the
		    // anticipator stop animations after the scatter animation.
		    _behaviors[SlotBehaviorDescription.Scatter] = new SlotBehavior(
				(ISpinConfig cfg, IReelSoundModel snd) => 
                { 
                    return _actionPlanBuilder.BuildStartSpinPlan(cfg, snd, _gameConfig.AnticipationConfig); 
                },
				(List<List<int>> viewReels, ISpinConfig spinConfig, IReelSoundModel sounds) =>
                { 
                    return _actionPlanBuilder.CheckAnticipationsBehavior(viewReels, _gameConfig.AnticipationConfig, spinConfig, sounds); 
                },
				ClosureAnticipationConfig(_actionPlanBuilder.BuildScatterLineAnimation, _gameConfig.AnticipationConfig),
				_gameConfig.RegularSpinConfig,
                _environmentCreator.RegularSpinSoundModel
            );

            // Same shape as the Scatter entry but uses BuildBonusLineAnimation. Both keep the
            // regular spin config and regular sounds.
            _behaviors[SlotBehaviorDescription.Bonus] = new SlotBehavior(
				(ISpinConfig cfg, IReelSoundModel snd) =>
                { 
                    return _actionPlanBuilder.BuildStartSpinPlan(cfg, snd, _gameConfig.AnticipationConfig); 
                },
				(List<List<int>> viewReels, ISpinConfig spinConfig, IReelSoundModel sounds) => 
                { 
                    return _actionPlanBuilder.CheckAnticipationsBehavior(viewReels, _gameConfig.AnticipationConfig, spinConfig, sounds); 
                },

                ClosureAnticipationConfig(_actionPlanBuilder.BuildBonusLineAnimation, _gameConfig.AnticipationConfig),
				_gameConfig.RegularSpinConfig,
                _environmentCreator.RegularSpinSoundModel
            );
		}

        public ISlotBehavior CreateBehavior(SlotBehaviorDescription behaviorDescription)
        {
            ISlotBehavior behavior;
            // Returns the cached instance, so every caller asking for the same description shares
            // one SlotBehavior. Descriptions not registered above throw NotSupportedException.
            if (_behaviors.TryGetValue(behaviorDescription, out behavior))
            {
                return behavior;
            }

            throw new NotSupportedException("Factory does not contain predefined behavior!");
        }
    }
}
