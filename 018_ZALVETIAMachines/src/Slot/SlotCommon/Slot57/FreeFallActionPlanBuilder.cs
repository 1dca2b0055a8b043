/*
 * Builds the timed action plans for a slot machine whose icons fall into place and explode: spin
 * start and stop, icon explosions with the cascade that refills the reels, and win line, free spin
 * and scatter animations. Each public Build method returns a tree of interval actions (sequences,
 * parallels, delays and callbacks) that the engine runs later. Reels are staggered by their index,
 * and rows are handled from the highest index, which the fall code treats as the bottom. Start and
 * stop plans wait for engine events reporting that every entity of a reel has accelerated or
 * stopped. BuildBangAnimation maps flat icon indexes to reel and row and hides the exploded icons;
 * ExplodeIconsOnReel then drops the icons above them and reuses the hidden entities to fill the
 * top rows, while the isNWays flag switches line animations between per-icon bound lines and
 * numbered paylines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using XLog;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Entities;
using Evtero.Utils;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Components;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using ColoringLine = ReelsEngine.Lines.ColoringLine;
using IconIndex = ReelsEngine.BaseGame.IconIndex;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;
using Sounds = ReelsEngine.BaseGame.ActionPlans.Sounds;
using V2ToV3AbstractAction = Evtero.Actions.AbstractAction;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot57
{
    internal class FreeFallActionPlanBuilder : BaseActionPlanBuilder
    {
        private readonly FreeFallReelsEngine _engine;
        /// <summary>
        /// Name of the icon action played on each exploding icon; its duration, when the icon model
        /// defines it, sets how long the explosion lasts before the icon is hidden.
        /// </summary>
        private readonly string _bangAnimName;
        /// <summary>
        /// Delay in milliseconds, rounded, between successive icon moves within one reel during the
        /// cascade.
        /// </summary>
        private readonly float _fallDelay;
        /// <summary>
        /// Extra delay added per exploding reel, so reels cascade one after another: the first
        /// exploding reel starts at 0, the second at this value, the third at twice it.
        /// </summary>
        private readonly float _reelsDelay;
        /// <summary>
        /// Selects per-icon bound lines (true) or numbered paylines (false) in the line animations,
        /// and enables the wild handling in the scatter animation.
        /// </summary>
        private readonly bool _isNWays;

        public FreeFallActionPlanBuilder(FreeFallReelsEngine engine, ILineModel lineModel,
            IReelsLinesObject lineRenderer, IReelsIconsObject animRenderer, string animationName, string bangAnimName,
            float fallDelay, float reelsDelay, IList<IReelAnimationActivator> anticipatorActivator,
            IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator,
            List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, bool isNWays = false)
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator)
        {
            _engine = engine;
            _bangAnimName = bangAnimName;
            _fallDelay = fallDelay;
            _reelsDelay = reelsDelay;
            _isNWays = isNWays;
        }

        #region Start spin

        /// <summary>
        /// Starting spin on reel
        /// </summary>
        /// <param name="reel">Reel ID</param>
        /// <returns>AbstractIntervalAction continued when reel reached SpinSpeed</returns>
        /// see ReelEngine:StartReel
        private AbstractIntervalAction StartReel(int reel, ISpinConfig config)
        {
            var sequence = new List<AbstractIntervalAction>();

            // Reels start staggered: with SpinStartDelay 50, reel 0 starts at once and reel 3
            // after 150 ms.
            var empty = new EmptyIntervalAction { DurationInMilliseconds = (reel) * config.SpinStartDelay };
            sequence.Add(empty);

            // Rows are started from the highest index down, each followed by SpinStartDelay, so
            // the icons of one reel start one by one.
            for (var line = _engine.ReelConfig.LineCount - 1; line >= 0; line--)
            {
                // Copy of the loop variable so each callback starts its own row.
                var closereLine = line;
                sequence.Add(new FuncIntervalAction(() => _engine.StartEntity(reel, closereLine,
                        new Vector2D(0, config.SpinSpeed), config.AccelerationDuration), true));
                var empty1 = new EmptyIntervalAction { DurationInMilliseconds = config.SpinStartDelay };
                sequence.Add(empty1);
            }

            // Placeholder that the handler below ends explicitly, so the returned parallel also
            // waits for the acceleration events and not only for the start sequence.
            var wait = new EmptyIntervalAction { DurationInMilliseconds = Int32.MinValue };

            // Starts at one per row; each EntityAccelerated event for this reel decrements it.
            var countEntityInReel = _engine.ReelConfig.LineCount;
            Action<Entity> OnEntityAccelerated = null;
            // The handler is attached when the plan is built, not when it runs, and removes itself
            // after the last entity of its reel, so a subscription stays until that reel has
            // accelerated.
            OnEntityAccelerated = entity =>
            {
                var reelIndex = _engine.EntitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);
                // Events arrive for every reel, so entities of other reels are filtered out by
                // their ReelIndex component.
                if (entity.Get<int>(reelIndex) == reel)
                {
                    countEntityInReel--;
                    if (countEntityInReel == 0)
                    {
                        wait.End();
                        _engine.EntityAccelerated -= OnEntityAccelerated;
                    }
                }
            };

            _engine.EntityAccelerated += OnEntityAccelerated;

            return new ParallelInterval(wait, new SequenceInterval(sequence));
        }

        public override AbstractIntervalAction BuildStartSpinPlan(ISpinConfig config, IReelSoundModel sounds,
            IAnticipationConfig anticipatorConfig)
        {
            var reelIds = new List<AbstractIntervalAction>();
            for (var i = 0; i < _engine.ReelConfig.ReelCount; i++)
            {
                var reel = i;
                reelIds.Add(StartReel(reel, config));
            }

            // Lines are cleared and the looping start sound begins before all reels start in
            // parallel, each with its own index-based delay.
            return new SequenceInterval(ActionPlans.Line.ClearLines(lineRenderer),
                Sounds.PlayLooping(sounds.GetStartSpinSound()), new ParallelInterval(reelIds));
        }

        #endregion Start spin

        #region Stop spin

        public override AbstractIntervalAction CheckAnticipationsBehavior(List<List<int>> viewReels,
            IAnticipationConfig anticipationConfig, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            // The anticipation config is ignored; stops always use the regular staggered stop
            // plan.
            return BuildStopRegularSpinPlan(viewReels, spinConfig, sounds);
        }

        /// <summary>
        /// Stopping a simultaneous spins on the reels
        /// </summary>
        /// <param name="reel">Reel ID</param>
        /// <returns>AbstractIntervalAction continued when all icons on the reel stopped</returns>
        private AbstractIntervalAction StopReel(int reel, List<int> winTapes,
            ISpinConfig config, IReelSoundModel sounds)
        {
            var sequence = new List<AbstractIntervalAction>();

            // Stops are staggered per reel the same way as starts, using SpinStopDelay.
            var empty = new EmptyIntervalAction { DurationInMilliseconds = reel * config.SpinStopDelay };
            sequence.Add(empty);

            for (var line = _engine.ReelConfig.LineCount - 1; line >= 0; line--)
            {
                var closereLine = line;
                sequence.Add(new FuncIntervalAction(() =>
                    _engine.StopEntity(reel, closereLine, winTapes[closereLine]), true));
                var empty1 = new EmptyIntervalAction { DurationInMilliseconds = config.SpinStopDelay };
                sequence.Add(empty1);
                // The stop sound is stopped and replayed for every row, so it restarts as each
                // icon lands.
                sequence.Add(Sounds.Stop(sounds.GetStopReelSound()));
                sequence.Add(Sounds.Play(sounds.GetStopReelSound()));
            }

            // Ended by the handler below when every entity on this reel has raised EntityStoped.
            var wait = new EmptyIntervalAction { DurationInMilliseconds = Int32.MinValue };

            var countEntityInReel = _engine.ReelConfig.LineCount;
            Action<Entity> OnEntityStoped = null;
            OnEntityStoped = entity =>
            {
                var reelIndex = _engine.EntitiesEngine.GetComponentIndex(ComponentNames.ReelIndex);
                if (entity.Get<int>(reelIndex) == reel)
                {
                    countEntityInReel--;
                    if (countEntityInReel == 0)
                    {
                        wait.End();
                        _engine.EntityStoped -= OnEntityStoped;
                    }
                }
            };

            _engine.EntityStoped += OnEntityStoped;
            return new ParallelInterval(wait, new SequenceInterval(sequence));
        }

        #endregion Stop spin

        #region Bang animation

        private AbstractIntervalAction ExplodeIconsOnReel(int reel, int[] lines, float fallDelay,
            List<List<int>> newViewReels, ISpinConfig config)
        {
            var maxVelocity = new Vector2D(0, config.SpinSpeed);
            // Sorts the caller's array in place into descending order, so lines[0] is the lowest
            // exploded row (highest index) and hidden entities are collected bottom first.
            Array.Sort(lines, (x, y) => y - x);
            var sequences = new List<AbstractIntervalAction>();

            var hiden = new List<Entity>();

            // Entities are looked up while the plan is built, before any move runs, so they refer
            // to the pre-cascade layout.
            for (var i = 0; i < lines.Length; i++)
            {
                var entity = _engine.GetStopedEntity(reel, lines[i]);
                hiden.Add(entity);
            }

            int xMoveIconsCount;
            int lineIndex;
            // xMoveIconsCount is how many exploded rows lie at or below the current row, that is
            // how far an intact icon falls; lineIndex points at the next exploded row still to
            // pass.
            xMoveIconsCount = 1;
            lineIndex = 1;
            // Example on four rows with lines {3,1}: sorted [3,1]; row 2 falls to 3; row 1 is
            // exploded, so the count becomes 2; row 0 falls to 2. Rows below lines[0] never move.
            for (var line = lines[0] - 1; line >= 0; line--)
            {
                if (lineIndex < lines.Length && line == lines[lineIndex])
                {
                    xMoveIconsCount++;
                    lineIndex++;
                    continue;
                }

                var entity = _engine.GetStopedEntity(reel, line);
                // Row the icon lands on; its icon id is taken from newViewReels so the moved
                // entity shows the post-cascade result.
                var path = line + xMoveIconsCount;
                // Each move is a callback followed by fallDelay, so icons fall one after another
                // from the bottom up.
                sequences.Add(new FuncIntervalAction(() =>
                {
                    _engine.IconEnumerator.SetWinIndex(reel, path, newViewReels[reel][path]);
                    _engine.MoveEntityTo(entity, path, maxVelocity);
                }, true));
                var empty = new EmptyIntervalAction { DurationInMilliseconds = (int)Math.Round(fallDelay) };
                sequences.Add(empty);
            }

            // Hidden entities refill the rows emptied at the top: counting down from the explosion
            // count, the first hidden entity goes to row count-1 and the last to row 0, rows 1 and
            // 0 in the example above.
            for (var i = 0; i < hiden.Count; i++)
            {
                // Captured copy of i so each callback moves its own entity.
                var closure = i;
                xMoveIconsCount--;
                var path = xMoveIconsCount;
                sequences.Add(new FuncIntervalAction(() =>
                {
                    _engine.IconEnumerator.SetWinIndex(reel, path, newViewReels[reel][path]);
                    _engine.MoveEntityTo(hiden[closure], path, maxVelocity);
                }, true));
                var empty = new EmptyIntervalAction { DurationInMilliseconds = (int)Math.Round(fallDelay) };
                sequences.Add(empty);
            }

            return new SequenceInterval(sequences);
        }

        /// <summary>
        /// Explode icons
        /// </summary>
        public virtual AbstractIntervalAction BuildBangAnimation(List<Line> oldWinLines, List<Line> newWinLines,
            List<List<int>> oldViewReels, List<List<int>> newViewReels, ISpinConfig config, IReelSoundModel sounds,
            long totalWin, long totalBet)
        {
            // One SetArray of exploded rows per reel; reels with no exploded icon stay null, which
            // later skips them.
            var tracker = new SetArray<int>[_engine.ReelConfig.ReelCount];
            foreach (Line line in oldWinLines)
            {
                foreach (int iconsIndexe in line.IconsIndexes)
                {
                    // A flat icon index is row * ReelCount + reel; with 5 reels, index 12 is reel
                    // 2, row 2.
                    int getReel = iconsIndexe % _engine.ReelConfig.ReelCount;
                    int getLine = iconsIndexe / _engine.ReelConfig.ReelCount;
                    if (tracker[getReel] == null)
                    {
                        tracker[getReel] = new SetArray<int>();
                    }

                    tracker[getReel].Add(getLine);
                }
            }

            var sequences = new List<AbstractIntervalAction>();

            var animationSequences = new List<AbstractIntervalAction>();

            for (var i = 0; i < _engine.ReelConfig.ReelCount; i++)
            {
                // The null check in the condition skips reels without explosions.
                for (var j = 0; tracker[i] != null && j < tracker[i].Array.Length; j++)
                {
                    var reelId = i;

                    var lineId = tracker[i].Array[j];

                    var animTime = 0f;
                    var animationParalelsActions = new List<AbstractIntervalAction>();

                    // The explosion length comes from the icon's own bang action; icons without
                    // one get a zero wait, so they are hidden right after the animation starts.
                    if (engine.IconModel.Icon(oldViewReels[i][lineId]) is {} iconModel && iconModel.GetActions().TryGetValue(_bangAnimName, out var localAnimation))
                        animTime = localAnimation.DurationInMilliseconds;

                    animationParalelsActions.Add(ActionPlans.Line.StartAnimationOnIcon(engine, reelId, lineId, _bangAnimName));
                    animationParalelsActions.Add(new EmptyIntervalAction { DurationInMilliseconds = animTime });
                    // The entity is fetched while the plan is built, so the callback hides the
                    // icon that occupied the cell before any cascade move.
                    var hidenEntity = _engine.GetStopedEntity(i, lineId);
                    animationParalelsActions.Add(ActionPlans.Line.StopAnimationOnIcon(engine, reelId, lineId, _bangAnimName));

                    animationParalelsActions.Add(new FuncIntervalAction(() => { _engine.HideEntity(hidenEntity); }, true));
                    // Each icon runs start, wait, stop and hide in order; all icons explode in
                    // parallel.
                    animationSequences.Add(new SequenceInterval(animationParalelsActions));
                }
            }

            // The explosion sound is picked by the id from GetMaxIconId, the smallest non-wild
            // icon id among the old wins, or -1 when only wilds won.
            var startIconExplodeSound = (_engine.IconModel as FreeFallIconModel).GetExplodeSound(GetMaxIconId(oldWinLines, oldViewReels));

            // Sound and explosions are added only when some icon explodes; the hook and the fall
            // are added either way.
            if (animationSequences.Count > 0)
            {
                sequences.Add(Sounds.Play(startIconExplodeSound?.ToSoundWrapper()));
                sequences.Add(new ParallelInterval(animationSequences));
            }

            // Hook between explosion and fall; the default adds an empty action.
            sequences.Add(BuildAfterBangAnimation(totalWin, totalBet));

            // build fall explod icons animation
            var fallAnimation = new List<AbstractIntervalAction>();
            // The offset grows only for reels that explode, so the cascade of the n-th exploding
            // reel starts after (n-1) * reelsDelay.
            var fallSoundDelay = 0f;
            for (int i = 0; i < _engine.ReelConfig.ReelCount; i++)
            {
                if (tracker[i] != null)
                {
                    fallAnimation.Add(new SequenceInterval(new EmptyIntervalAction { DurationInMilliseconds = (int) Math.Round(fallSoundDelay) }, ExplodeIconsOnReel(i, tracker[i].Array, _fallDelay, newViewReels, config)));

                    fallSoundDelay += _reelsDelay;
                }
            }

            // The stop sound plays once, in parallel with the cascades, as they begin.
            fallAnimation.Add(Sounds.Play(sounds.GetStopReelSound()));

            sequences.Add(new ParallelInterval(fallAnimation));

            if (sequences.Count == 0)
            {
                return new EmptyIntervalAction();
            }

            return new SequenceInterval(sequences);
        }

        /// <summary>
        /// Override point run after all icons are hidden and before icons fall; receives the win
        /// and bet totals.
        /// </summary>
        protected virtual AbstractIntervalAction BuildAfterBangAnimation(long totalWin, long totalBet)
        {
            return new EmptyIntervalAction();
        }

        #endregion Bang animation

        #region Base spin sequences

        public override AbstractIntervalAction BuildStopRegularSpinPlan(List<List<int>> viewReels,
            ISpinConfig config, IReelSoundModel sounds)
        {
            var reelIds = new List<AbstractIntervalAction>();
            for (int i = 0; i < _engine.ReelConfig.ReelCount; i++)
            {
                var reel = i;
                // viewReels[reel] supplies the icon that each row of this reel stops on.
                reelIds.Add(StopReel(reel, viewReels[reel], config, sounds));
            }

            // The start spin sound fades only after every reel has fully stopped.
            return new SequenceInterval(new ParallelInterval(reelIds),
                Sounds.FadeStop(sounds.GetStartSpinSound()));
        }

        private int GetMaxIconId(List<Line> winLines, List<List<int>> viewReels)
        {
            // Distinct flat indexes are mapped to icon ids through viewReels, then wild ids are
            // removed; Except also drops duplicate ids.
            var iconIds = ((winLines.SelectMany(p => p.IconsIndexes)).Distinct()).ToList().Select((p =>
                    viewReels[p % this.reelCount][p / this.reelCount]))
                .Except(this.WildIcons.Select(p => p.IconIndex)).ToList();
            // Returns the smallest remaining id, not the largest, or -1 when none remain.
            return iconIds.Count > 0 ? iconIds.Min() : -1;
        }

        private AbstractIntervalAction GetSoundAction(IReelSoundModel sounds)
        {
            var winSound = sounds.GetWinSound();
            var actions = new List<AbstractIntervalAction>() { Sounds.Play(winSound) };

            // Skipped when the win sound player reports it finished, so the wait lasts as long as
            // the sound; the handler detaches itself on its first call.
            var totalWinWaitAction = new WaitAction();
            Action onWinSoundStoped = null;
            onWinSoundStoped = () =>
            {
                totalWinWaitAction.Skip = true;
                winSound.Player.PlayingFinished -= onWinSoundStoped;
            };
            winSound.Player.PlayingFinished += onWinSoundStoped;

            actions.Add(totalWinWaitAction);
            actions.Add(Sounds.Stop(winSound));

            return new SequenceInterval(actions);
        }
        #endregion

        #region Animation sequences

        internal struct IconInfo
        {
            /// <summary>
            /// The index into the flat list of all icons.
            /// </summary>
            internal int Index { get; set; }

            /// <summary>
            /// The reel on which this icon appears (column index).
            /// </summary>
            internal int ReelId { get; set; }

            /// <summary>
            /// The line on which this icon appears (row index).
            /// </summary>
            internal int LineId { get; set; }

            /// <summary>
            /// The icon drawn in this icon slot (icon index).
            /// </summary>
            internal int DrawId { get; set; }
        }

        private AbstractIntervalAction FreeSpinLineAnimation(IReelsLinesObject renderer,
            AnimationLinesData animationData, string animation, float blinkDuration, int blinkIterations,
            IReelSoundModel sounds)
        {
            //We don't support more than 1 animation for free spin lines so far.
            const int animationItem = 0;
            var time = 0f;
            var blinkAction = ActionPlans.Line.Blink(lineRenderer, blinkDuration, blinkIterations);
            var sequenceList = new List<AbstractIntervalAction>();
            // Only the first item of animationData is used, so it must exist; with no lines the
            // result is an empty action and no win sound plays.
            if (animationData[animationItem].LinesBatch.Count > 0)
            {
                sequenceList.Add(ActionPlans.Line.AddLinesToDraw(renderer, animationData[animationItem].LinesBatch));
                sequenceList.Add(time > 0 ? new TimedIntervalAction(blinkAction, time) : blinkAction);
                sequenceList.Add(ActionPlans.Line.ClearLines(renderer));
            }
            if (sequenceList.Count > 0)
            {
                // Lines blink and clear while the win sound action runs in parallel until that
                // sound finishes.
                return new ParallelInterval(new SequenceInterval(sequenceList), GetSoundAction(sounds));
            }
            else
            {
                return new EmptyIntervalAction();
            }
        }

        /// <summary>
        /// Create animationLinesData for all line wins without lines.
        /// </summary>
        /// <param name="winLines">List of all winning lines including all their icons.</param>
        /// <param name="viewReels">List of all reels on the slot screen.</param>
        /// <see cref="BuildScatterLineAnimation"/>
        protected virtual AnimationLinesData CreateAnimationSingleLinesData(List<Line> winLines,
            List<List<int>> viewReels)
        {
            // Icon info is built once and shared between the combined item and the per-line items.
            var icons = CreateIconInfo(winLines, viewReels);
            var data = CreateAnimationAllLinesData(winLines, viewReels, icons);
            // Result layout: item 0 holds every winning icon's bound line, then one item per win
            // line in winLines order.
            foreach (var line in winLines)
            {
                data.Add(CreateSingleLineAnimationItem(line, icons));
            }
            return data;
        }

        protected virtual AnimationLinesDataItem CreateSingleLineAnimationItem(Line line, Dictionary<int, IconInfo> iconInfo)
        {
            var item = new AnimationLinesDataItem();
            var lineIcons = line.IconsIndexes.Select(p => iconInfo[p].DrawId).ToList();
            // The color defaults to the first icon's, but the first non-wild icon wins if there is
            // one; for icons [wild, 4, 4] the line takes icon 4's color.
            var lineColor = this.GetBoundColor(lineIcons[0]);
            if (lineIcons.Any(p => this.WildIcons.FindIndex(x => x.IconIndex == p) == -1))
            {
                var lic = lineIcons.First(p => this.WildIcons.FindIndex(x => x.IconIndex == p) == -1);
                lineColor = this.GetBoundColor(lic);
            }
            foreach (var i in line.IconsIndexes)
            {
                item.IconsBatch.Add(new IconIndex(iconInfo[i].ReelId, iconInfo[i].LineId, iconInfo[i].DrawId, true));
                // Bound lines are looked up by the flat icon index, not by the icon id.
                item.LinesBatch.Add(new ColoringLine(lineColor, lineModel.GetSymbolBoundLine(i).Line));
            }
            return item;
        }

        protected virtual AnimationLinesData CreateAnimationAllLinesData(IEnumerable<Line> winLines, List<List<int>> viewReels, Dictionary<int, IconInfo> info = null)
        {
            var data = new AnimationLinesData();
            // Builds icon info only when the caller did not pass it in.
            data.Add(CreateAllLinesAnimationItem(info ?? CreateIconInfo(winLines, viewReels)));
            return data;
        }

        protected AnimationLinesDataItem CreateAllLinesAnimationItem(IReadOnlyDictionary<int, IconInfo> iconInfo)
        {
            var item = new AnimationLinesDataItem();
            // One colored bound line per distinct winning icon, colored by the icon drawn there.
            foreach (var icon in iconInfo.Keys)
            {
                var line = lineModel.GetSymbolBoundLine(icon); // get line to render
                item.LinesBatch.Add(new ColoringLine(GetBoundColor(iconInfo[icon].DrawId), line.Line));
            }
            return item;
        }

        protected Color GetBoundColor(int index)
        {
            // Uses the icon id as a line data index and takes its first point's color; without a
            // line model every color is white.
            return lineModel is null ? Color.White : (lineModel.GetLineData(index).Points[0].Color);
        }

        /// <summary>
        /// Create a list of information about all icons involved in the wins.
        /// </summary>
        /// <param name="winLines">List of all winning lines including all their icons.</param>
        /// <param name="viewReels">List of all reels on the slot screen.</param>
        /// <returns>A dict with all icons information indexed by their index in viewReel list.</returns>
        protected virtual Dictionary<int, IconInfo> CreateIconInfo(IEnumerable<Line> winLines,
                IReadOnlyList<List<int>> viewReels)
            => ((winLines.SelectMany(p => p.IconsIndexes)).Distinct()).ToList().Select((p => new IconInfo
                {
                    Index = p,
                    ReelId = p % this.reelCount,
                    LineId = p / this.reelCount,
                    DrawId = viewReels[p % this.reelCount][p / this.reelCount]
                }))
                .ToDictionary(p => p.Index, p => p);


        #region Line Animations

        public override AbstractIntervalAction BuildRegularLineAnimation(List<Line> winLines,
            List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            var sequences = new List<AbstractIntervalAction>();
            var allAnimation = new AnimationLinesData();
            // N-ways gives a combined item plus one item per win line; otherwise item 0 collects
            // the numbered paylines and each win line adds its own item.
            if (_isNWays)
            {
                allAnimation = CreateAnimationSingleLinesData(winLines, viewReels);
            }
            else
            {
                var all = new AnimationLinesDataItem();
                // Wins with LineIndex 0 draw no payline; LineIndex is 1-based, so it is shifted by
                // one for GetLine.
                var unwinningLines = winLines.Where((line) =>
                    line.LineIndex != 0);
                foreach (var line in unwinningLines)
                {
                    all.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
                }

                allAnimation.Add(all);
                foreach (var line in winLines)
                {
                    all = MakeExcludedLineDataItem(line, viewReels, -1);
                    allAnimation.Add(all);
                }
            }

            // Line and icon animations and their sound run side by side from the same data.
            sequences.Add(new ParallelInterval(
                ActionPlans.Line.StartLineAnimations(engine, lineRenderer, allAnimation, animationName, config.BlinkDuration, config.BlinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator),
                Sounds.StartLineSound(engine, allAnimation, animationName, config.BlinkDuration, config.BlinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator)
            ));
            return new SequenceInterval(sequences);
        }

        public override AbstractIntervalAction BuildFreeSpinsLineAnimation(List<Line> winLines,
            List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            // With no wins the plan is only the NoWinDelay pause.
            if (winLines.Count == 0)
            {
                return ActionPlans.Delay(config.NoWinDelay);
            }

            var data = new AnimationLinesData();
            // N-ways uses only the combined bound-line item, paylines otherwise; either way only
            // item 0 is animated.
            if (_isNWays)
            {
                data = CreateAnimationAllLinesData(winLines, viewReels);
            }
            else
            {
                var unwinningLines = winLines.Where((line) =>
                    line.LineIndex != 0);
                var lines = new AnimationLinesDataItem();
                foreach (var line in unwinningLines)
                {
                    lines.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
                }

                data.Add(lines);
            }
            return FreeSpinLineAnimation(lineRenderer, data, animationName, config.BlinkDuration,
                config.BlinkIterations, sounds);
        }

        public override AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines,
            List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {

            // Only N-ways handles wilds here; other modes use the base behaviour.
            if (_isNWays)
            {
                // data[0] records reels with an activated wild and their wild icons; data[1] later
                // holds the LineIndex 0 win.
                var data = new AnimationLinesData();
                var item = new AnimationLinesDataItem();
                data.Add(item);
                List<int> lineIcons = null;

                // Only the first win with LineIndex 0 is used.
                for (int i = 0; i < winLines.Count; i++)
                {
                    if (winLines[i].LineIndex == 0)
                    {
                        lineIcons = winLines[i].IconsIndexes;
                        break;
                    }
                }

                var actions = new List<AbstractIntervalAction>();
                var resets = new List<AbstractIntervalAction>();

                for (int i = 0; i < viewReels.Count; i++)
                {
                    foreach (var wildIcon in WildIcons)
                    {
                        for (int j = 0; j < viewReels[i].Count; j++)
                        {
                            int lineIndex = j;
                            int wild = wildIcon.IconIndex;
                            // For row 0 previous equals j, so previousIcon becomes -1 and a wild
                            // in the first row always counts as a run start.
                            int previous = j > 0 ? j - 1 : j;
                            var startIcon = viewReels[i][lineIndex];
                            var previousIcon = lineIndex != previous ? viewReels[i][previous] : -1;
                            var lineRange = viewReels[i].Count;
                            // Run of this wild id starting at row j, whose length goes to the
                            // enumerator; for a column [3, W, W, 5], j = 1 gives a run of 2, and j
                            // = 2 is skipped because the row above is also W.
                            var wildIndexes =
                                viewReels[i].GetRange(lineIndex, lineRange - lineIndex).TakeWhile((p) => p == wild)
                                    .ToList();
                            var wilds = Enumerable.Range(lineIndex, lineRange - lineIndex).ToList();
                            var wildCount = wildIndexes.Count();

                            // Fires once per contiguous wild run on a reel that ContainsReel
                            // accepts for the rows from j down, and only when a wild activator is
                            // set.
                            if (lineIndex != -1 && ContainsReel(winLines, viewReels, i, wilds) &&
                                startIcon != previousIcon &&
                                startIcon == wildIcon.IconIndex &&
                                wildActivator != null)
                            {
                                var closureReel = i;
                                var wildPosition = WildEnumerator.GetIconPosition(j, wildCount);
                                var wildIndex = WildEnumerator.GetIconIndex(wildIcon.IconIndex, i, viewReels);
                                // When the wild size equals the reel height and the wild is not
                                // long, the whole column of the caller's viewReels is overwritten
                                // with the wild id, and later reads in this method and in the line
                                // animations see the filled column.
                                if (WildEnumerator.WildSize == lineRange && !wildIcon.IsLong)
                                {
                                    for (var k = 0; k < viewReels[closureReel].Count; k++)
                                    {
                                        viewReels[i][k] = wildIcon.IconIndex;
                                    }
                                }

                                data[0].Wilds.Add(i);
                                // Per wild: start its activator, wait its duration, then trigger
                                // the extra wild animation; the matching stop is collected
                                // separately to run at the end.
                                actions.Add(new FuncIntervalAction(() =>
                                    wildActivator.Start(closureReel, wildPosition, wildIndex, lineIndex), true));
                                actions.Add(ActionPlans.Delay(wildActivator.AnimationDuration(closureReel,
                                    wildPosition, wildIndex, lineIndex)));
                                actions.Add(new FuncIntervalAction(() => StartAdditionalWildAnimation(viewReels), true));
                                resets.Add(new FuncIntervalAction(() =>
                                    wildActivator.Stop(closureReel, wildPosition, wildIndex, lineIndex), true));
                                item.IconsBatch.Add(new IconIndex(i, j, wild, true));
                            }
                        }
                    }
                }

                // A new item holds the line icons, while the wild item stays in data[0].
                item = new AnimationLinesDataItem();
                if (lineIcons != null)
                {
                    foreach (var lineIcon in lineIcons)
                    {
                        item.LinesBatch.Add(new ColoringLine(Color.Yellow, lineModel.GetSymbolBoundLine(lineIcon).Line));
                        // HACKY : LineId calculation due to LineId should be UnitId (related with viewReel indexing)
                        int reelid = lineIcon % reelCount;
                        int lineid = lineIcon / reelCount;
                        // drawId is read after any column overwrite above, so a filled reel
                        // reports the wild id.
                        int drawId = viewReels[reelid][lineid];
                        item.IconsBatch.Add(new IconIndex(reelid, lineid, drawId, true));
                    }
                }

                data.Add(item);

                // Order: stop the start spin sound, play all wild activations together, then line
                // animations with sound, then stop every activator.
                var sequences = new List<AbstractIntervalAction>();
                sequences.Add(ActionPlans.Sounds.Stop(sounds.GetStartSpinSound()));
                sequences.Add(new ParallelInterval(actions));
                sequences.Add(new ParallelInterval(ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data, animationName,
                    config.BlinkDuration, config.BlinkIterations, WildIcons, WildEnumerator, viewReels,
                    wildActivator),
                    Sounds.StartLineSound(engine, data, animationName, config.BlinkDuration, config.BlinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator)
                ));
                sequences.Add(new ParallelInterval(resets));

                return new SequenceInterval(sequences);
            }

            return base.BuildScatterLineAnimation(winLines, viewReels, config, anticipatorConfig, sounds);
        }

        #endregion

        #endregion
    }
}
