/*
 * Builds the timed action plans for this free-fall slot's reels: stopping reels on a result, the
 * win animations, and the bang cascade that restarts and re-stops reels between two results. Each
 * plan is a tree of SequenceInterval and ParallelInterval nodes built from per-reel start and stop
 * actions. Those actions learn that a reel is done by counting the engine's EntityAccelerated and
 * EntityStoped events. Feature animations, sounds and the giant-icon size come from the shared
 * Slot93FeatureComponent. Two messages sent through the event aggregator let the footer follow the
 * cascade.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot57;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Entities;
using ReelsEngine;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Components;
using ZALVETIA.Machines.Slot.SlotCommon.Slot57;
using Evtero.Actions;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
    internal class Slot93FreeFallActionPlanBuilder: FreeFallActionPlanBuilder
    {
        /// <summary>
        /// Set from the constructor's engine with an as cast, so it is null when that engine is not
        /// a Slot93FreeFallReelsEngine; every plan reads ReelConfig, entities and events through
        /// it.
        /// </summary>
        private readonly Slot93FreeFallReelsEngine _engine;
	    private readonly IGameConfig _gameConfig;
		private readonly Slot93FeatureComponent _slot93FeatureComponent;
        private readonly IEventAggregator _eventAggregator;

        public Slot93FreeFallActionPlanBuilder(FreeFallReelsEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, IReelsIconsObject animRenderer,
		    string animationName, float fallDelay, float reelsDelay, IList<IReelAnimationActivator> anticipatorActivator,
		    IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator,
            IGameConfig gameConfig, Slot93FeatureComponent slot93FeatureComponent, IEventAggregator eventAggregator) : 

            base(engine,lineModel,lineRenderer,animRenderer, animationName, string.Empty, fallDelay, reelsDelay, anticipatorActivator, wildActivator,
		    featureActivator, wildIcons, wildEnumerator, false)
        {
            _engine = engine as Slot93FreeFallReelsEngine;
            _slot93FeatureComponent = slot93FeatureComponent;
            _gameConfig = gameConfig;
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// All reels stop in parallel, and the stagger between reels comes from the per-reel delay
        /// inside StopReel. The fall sound is requested for each reel. Once every reel has stopped,
        /// the start-spin sound is faded out.
        /// </summary>
        public override AbstractIntervalAction BuildStopRegularSpinPlan(List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            var actions = new List<AbstractIntervalAction>();
            for (int reel = 0; reel < _engine.ReelConfig.ReelCount; reel++)
            {
                var closureReel = reel;
                actions.Add(StopReel(closureReel, viewReels[closureReel], config, sounds, true));
            }

            return new SequenceInterval(new ParallelInterval(actions), Sounds.FadeStop(sounds.GetStartSpinSound()));
        }

        /// <summary>
        /// Plays a 1200 ms anticipation animation on the stopped entity in the first row holding 1
        /// of each reel. Scanning ends at the first reel with no 1, so only a leading run of reels
        /// animates: with 1s in reels 0, 1 and 3, only reels 0 and 1 do. If reel 0 has no 1, an
        /// empty action is returned.
        /// </summary>
        private AbstractIntervalAction BuildAnticipationAnimation(List<List<int>> viewReels)
        {
            var animationList = new List<AbstractIntervalAction>();
            for (int reel = 0; reel < viewReels.Count; reel++)
            {
                EmptyIntervalAction animationListPart = null;
                for (int line = 0; line < viewReels[reel].Count; line++)
                {
                    if (viewReels[reel][line] == 1)
                    {
                        var closureReel = reel;
                        var closureLine = line;
                        animationListPart = new EmptyIntervalAction();

                        // The entity is fetched when the action begins, once the plan has run up
                        // to this point, rather than while the plan is being built.
                        animationListPart.Beginning += () =>
                        {
                            var entity = _engine.GetStopedEntity(closureReel, closureLine);
                            _engine.StartAnimation(entity, "anticipation");
                        };

                        break;
                    }
                }

                if (animationListPart == null)
                    break;

                animationListPart.DurationInMilliseconds = 1200;
                animationList.Add(animationListPart);
            }

            if (animationList.Count > 0)
                return new ParallelInterval(animationList);

            return new EmptyIntervalAction();
        }

	    public override AbstractIntervalAction BuildRegularLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
	    {
            // A result whose only win line has LineIndex 0 gets no line animation at all, not even
            // anticipation or voice; the footer's ToSkip ignores the same case.
            if (winLines.Count == 1 && winLines[0].LineIndex == 0)
                return new EmptyIntervalAction();

		    // Anticipation runs first, then a random voice animation from the feature component,
		    // then the base line animation.
		    return 
				new SequenceInterval(
					BuildAnticipationAnimation(viewReels),
					BuildRandomVoiceAnimation(),
					base.BuildRegularLineAnimation(winLines, viewReels, config, sounds));
	    }

        /// <summary>
        /// Same three-step order as regular wins, but without the single LineIndex 0 exception; the
        /// free-spin and scatter variants below follow the same pattern.
        /// </summary>
        public override AbstractIntervalAction BuildAutoSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
	    {
		    return 
				new SequenceInterval(
					BuildAnticipationAnimation(viewReels),
					BuildRandomVoiceAnimation(),
					base.BuildAutoSpinsLineAnimation(winLines, viewReels, config, sounds));
	    }

        public override AbstractIntervalAction BuildFreeSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
	    {
		    return 
				new SequenceInterval(
					BuildAnticipationAnimation(viewReels),
					BuildRandomVoiceAnimation(),
					base.BuildFreeSpinsLineAnimation(winLines, viewReels, config, sounds));
	    }

        public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
	    {
		    return 
				new SequenceInterval(
					BuildAnticipationAnimation(viewReels),
					BuildRandomVoiceAnimation(),
					base.BuildScatterLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds));
	    }

	    private AbstractIntervalAction BuildRandomVoiceAnimation()
	    {
		    return _slot93FeatureComponent.GetRandomVoiceAnimation();
	    }

	    public override AbstractIntervalAction BuildBangAnimation(List<Line> oldWinLines, List<Line> newWinLines, List<List<int>> oldViewReels, List<List<int>> newViewReels,
		    ISpinConfig config, IReelSoundModel sounds, long totalWin, long totalBet)
	    {
		    // Marks each reel column that holds an icon of an old win line by taking icon indexes
		    // modulo reelCount, so with 5 reels index 7 falls on reel 2. giantIconCount ends as
		    // the number of distinct reels marked.
		    bool[] reels = new bool[reelCount];

		    int giantIconCount = 0;
		    foreach (var winLine in oldWinLines)
		    {
			    foreach (var icon in winLine.IconsIndexes)
			    {
				    var reel = icon % reelCount;
				    if (!reels[reel])
				    {
					    giantIconCount++;
					    reels[reel] = true;
				    }
			    }
		    }

		    var startFallFunctionIntervalActions = new List<AbstractIntervalAction>();
		    var startReelFunctionIntervalActions = new List<AbstractIntervalAction>();
		    var resetFallFunctionIntervalActions = new List<AbstractIntervalAction>();
		    var stopReelFunctionIntervalActions = new List<AbstractIntervalAction>();

		    var totalAmount = newWinLines.Sum(x => x.WinAmount);
			var giantIconSize = _slot93FeatureComponent.GetGiantIconSize(newViewReels);
		    var needDetectGiantIcon = !String.IsNullOrEmpty(giantIconSize);

		    // Builds start-fall, start, reset-fall and stop actions for reels 0 to giantIconCount
		    // - 1 by index, not for the specific reels marked above. The fall sound on stopping is
		    // requested only when the new result has no giant-icon size.
		    for (int index = 0; index < giantIconCount; index++)
		    {
			    var closureIndex = index;
			    startFallFunctionIntervalActions.Add(_slot93FeatureComponent.GetStartFallAnimation(closureIndex));
			    startReelFunctionIntervalActions.Add(StartReel(closureIndex, config));
			    resetFallFunctionIntervalActions.Add(_slot93FeatureComponent.GetResetFallAnimation(closureIndex));
			    stopReelFunctionIntervalActions.Add(StopReel(closureIndex, newViewReels[closureIndex], config, sounds, !needDetectGiantIcon));
		    }

		    // SandFallShow is sent together with the start-fall animations, and the footer
		    // responds by switching to busy spin.
		    if (giantIconCount > 0)
				startFallFunctionIntervalActions.Add(GetStartFallEventAction());

			var giantIconStartAction = needDetectGiantIcon
				? _slot93FeatureComponent.GetGiantIconStartAnimation(giantIconSize, totalAmount)
				: new EmptyIntervalAction();

			var giantIconSkipAction = needDetectGiantIcon
				? _slot93FeatureComponent.GetGiantIconSkipAnimation(giantIconSize, totalAmount)
				: new EmptyIntervalAction();

		    var giantIconEventAction = needDetectGiantIcon
			    ? GetGiantIconEventAction()
			    : new EmptyIntervalAction();

			// The giant-icon reset runs only when the top-left cell of the old view holds 0.
			var resetGiantIconAction = oldViewReels[0][0] == 0 
				? _slot93FeatureComponent.GetGiantIconResetAnimation()
				: new EmptyIntervalAction();

		    // The steps run strictly in this order: clear lines, start-fall animations, start
		    // reels, giant-icon reset, reset-fall animations, giant-icon event, start and skip
		    // animations, and finally the reel stops. Actions inside each ParallelInterval run
		    // together.
		    return new SequenceInterval(
			    ReelsEngine.BaseGame.ActionPlans.Line.ClearLines(lineRenderer),
			    new ParallelInterval(startFallFunctionIntervalActions),
			    new ParallelInterval(startReelFunctionIntervalActions),
				resetGiantIconAction,
				new ParallelInterval(resetFallFunctionIntervalActions),
			    giantIconEventAction,
				giantIconStartAction,
				giantIconSkipAction,
			    new ParallelInterval(stopReelFunctionIntervalActions));
	    }

		private AbstractIntervalAction GetStartFallEventAction()
	    {
		    return new FuncIntervalAction(() => _eventAggregator.SendMessageAsync(new Slot93Events.SandFallShow()), true);
	    }

		/// <summary>
		/// GiantIconShow makes the footer run its internal skip.
		/// </summary>
		private AbstractIntervalAction GetGiantIconEventAction()
	    {
		    return new FuncIntervalAction(() => _eventAggregator.SendMessageAsync(new Slot93Events.GiantIconShow()), true);
	    }

	    /// <summary>
	    /// Starts one reel. It first waits reel * SpinStartDelay, then starts the entities from the
	    /// bottom row up, SpinStartDelay apart, each with velocity (0, SpinSpeed) over
	    /// AccelerationDuration. With SpinStartDelay 50 and 3 rows, reel 2 starts its first entity
	    /// at 100 ms and its last at 200 ms.
	    /// </summary>
	    private AbstractIntervalAction StartReel(int reel, ISpinConfig config)
	    {
		    var actionList = new List<AbstractIntervalAction>();

		    actionList.Add(new EmptyIntervalAction {DurationInMilliseconds = reel * config.SpinStartDelay});
		    for (int line = _engine.ReelConfig.LineCount - 1; line >= 0; line--)
		    {
			    var closereLine = line;
			    actionList.Add(new FuncIntervalAction(() =>
			        _engine.StartEntity(reel, closereLine, new Vector2D(0, config.SpinSpeed), config.AccelerationDuration), true));
			    actionList.Add(new EmptyIntervalAction {DurationInMilliseconds = config.SpinStartDelay});
		    }

		    // The wait is finished by the handler below, not by its duration. The handler counts
		    // EntityAccelerated events from this reel, ends the wait on the LineCount-th one and
		    // then unsubscribes itself; events from other reels are ignored.
		    var wait = new EmptyIntervalAction {DurationInMilliseconds = int.MinValue};
		    int countEntityInReel = _engine.ReelConfig.LineCount;
		    Action<Entity> onAccelerateEntity = null;
		    onAccelerateEntity = (entity) =>
		    {
			    var reelIndex = _engine.EntitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);
			    if (entity.Get<int>(reelIndex) != reel)
				    return;

			    if (--countEntityInReel == 0)
			    {
				    wait.End();
				    _engine.EntityAccelerated -= onAccelerateEntity;
			    }
		    };
		    _engine.EntityAccelerated += onAccelerateEntity;

		    return new ParallelInterval(wait, new SequenceInterval(actionList));
	    }

	    /// <summary>
	    /// Values above 100 are reduced by integer division before the comparison, so 1205 and 12
	    /// both match 12, while 100 is compared as 100.
	    /// </summary>
	    private bool CheckIcon(int icon, int id)
	    {
		    return (icon > 100 ? icon / 100 : icon) == id;
	    }

	    /// <summary>
	    /// Stops one reel on its result tapes. It first sets the tapes on the icon enumerator,
	    /// waits a delay based on the reel index, then stops rows from the bottom up with
	    /// SpinStopDelay between steps. It completes once the reel's entities have raised
	    /// EntityStoped. A row holding 12 may be stopped together with the row above, both on the
	    /// lower row's value, and the loop then skips that upper row.
	    /// </summary>
	    private AbstractIntervalAction StopReel(int reel, List<int> winTapes, ISpinConfig config, IReelSoundModel sounds, bool playSound)
		{
			_engine.IconEnumerator.SetWinTapes(reel, winTapes);
			var actionList = new List<AbstractIntervalAction>();
		    // Reels are staggered by SpinStopDelay / 1.8 each: with SpinStopDelay 90, reel 2 waits
		    // 180 / 1.8 = 100 ms.
		    actionList.Add(new EmptyIntervalAction((int) Math.Round( reel * config.SpinStopDelay / 1.8f )));
		    var alreadyPlaySpinStopSound = playSound;
		    for (int line = _engine.ReelConfig.LineCount - 1; line >= 0; line--)
		    {
			    var closureLine = line;
			    if (winTapes[closureLine] == 12)
			    {
				    if (closureLine == 0)
				    {
					    var b1 = !CheckIcon(winTapes[closureLine + 1], 12);
					    var b2 = CheckIcon(winTapes[closureLine + 1], 12) && CheckIcon(winTapes[closureLine + 2], 12) && !CheckIcon(winTapes[closureLine + 3], 12);

					    if (b1 && b2)
					    {
						    actionList.Add(new ParallelInterval(new FuncIntervalAction(() => _engine.StopEntity(reel, closureLine, winTapes[closureLine]), true), new FuncIntervalAction(() => _engine.StopEntity(reel, closureLine - 1, winTapes[closureLine]), true)));
						    line--;
					    }
					    else
					    {
						    actionList.Add(new FuncIntervalAction(() => _engine.StopEntity(reel, closureLine, winTapes[closureLine]), true));
					    }
				    }
				    else if (closureLine == _engine.ReelConfig.LineCount - 1)
				    {
					    // On the bottom row a 12 stops alone when the row above is not 12, or when
					    // exactly the two rows above are 12 with a different value above them;
					    // otherwise it is paired with the row above. With four rows x, 12, 12, 12,
					    // the bottom 12 stops alone and the next 12 is then paired with the row
					    // above it.
					    var b1 = !CheckIcon(winTapes[closureLine - 1], 12);
					    var b2 = CheckIcon(winTapes[closureLine - 1], 12) && CheckIcon(winTapes[closureLine - 2], 12) && !CheckIcon(winTapes[closureLine - 3], 12);

					    if (b1 || b2)
						{
							actionList.Add(new FuncIntervalAction(() => _engine.StopEntity(reel, closureLine, winTapes[closureLine]), true));
					    }
					    else
					    {
						    actionList.Add(new ParallelInterval(new FuncIntervalAction(() => _engine.StopEntity(reel, closureLine, winTapes[closureLine]), true), new FuncIntervalAction(() => _engine.StopEntity(reel, closureLine - 1, winTapes[closureLine]), true)));
						    line--;
					    }
				    }
				    else
				    {
						// A 12 on any middle row is stopped together with the row above, and that
						// row is skipped.
						actionList.Add(new ParallelInterval(new FuncIntervalAction(() => _engine.StopEntity(reel, closureLine, winTapes[closureLine]), true), new FuncIntervalAction(() => _engine.StopEntity(reel, closureLine - 1, winTapes[closureLine]), true)));
					    line--;
				    }
			    }
			    else
			    {
				    actionList.Add(new FuncIntervalAction(() => _engine.StopEntity(reel, closureLine, winTapes[closureLine]), true));
				}

				actionList.Add(new EmptyIntervalAction {DurationInMilliseconds = config.SpinStopDelay});

				// The fall sound is restarted only once, after the first stop step, and only when
				// playSound is set.
				if (alreadyPlaySpinStopSound)
				{
					alreadyPlaySpinStopSound = false;
					actionList.Add(Sounds.Stop(_slot93FeatureComponent.GetFallSound().ToSoundWrapper()));
					actionList.Add(Sounds.Play(_slot93FeatureComponent.GetFallSound().ToSoundWrapper()));
				}
			}

	        // Same counting wait as in StartReel, but on EntityStoped, awaiting LineCount events
	        // from this reel.
	        var wait = new EmptyIntervalAction {DurationInMilliseconds = int.MinValue};
	        int countEntityInReel = _engine.ReelConfig.LineCount;
	        Action<Entity> onStopEntity = null;
	        onStopEntity = (entity) =>
	        {
		        var reelIndex = _engine.EntitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);
		        if (entity.Get<int>(reelIndex) != reel)
			        return;

		        if (--countEntityInReel == 0)
		        {
			        wait.End();
			        _engine.EntityStoped -= onStopEntity;
		        }
	        };
	        _engine.EntityStoped += onStopEntity;

	        return new ParallelInterval(wait, new SequenceInterval(actionList));
		}
	}
}
