/*
 * Builds the timed action plan that plays win lines and wild animations for this slot.
 * BuildRegularLineAnimation first makes batch 0, which holds every win line and every wild on a
 * reel that some win line crosses. It then adds one batch per win line and passes all the batches
 * to MakeRegularLineSequenceActions, which places StartLineAnimations between the start-wild and
 * stop-wild actions. StartLineAnimations turns the batches into one sequence, starting and
 * stopping wild animations only for icons that differ between consecutive batches. Wild positions
 * and animation indices come from Slot76WildEnumerator, so the enumerator given to the constructor
 * must be that type or the casts throw.
 */
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame;
using static ReelsEngine.BaseGame.ActionPlans;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using System;
using System.Collections.Generic;
using System.Linq;
using ActionPlans = ReelsEngine.BaseGame.ActionPlans;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot76
{
    /// <summary>
    /// Passes every constructor argument to the base builder unchanged. It overrides plan building
    /// so that wild blocks spanning several rows, and doubled icons paired across reels, are
    /// positioned through Slot76WildEnumerator.
    /// </summary>
    internal class Slot76ActionPlanBuilder : BaseActionPlanBuilder
    {
        #region Constructor
        public Slot76ActionPlanBuilder(ReelEngine                     engine,
                                       ILineModel                     lineModel,
                                       IReelsLinesObject              lineRenderer,
                                       string                         animationName,
                                       IList<IReelAnimationActivator> anticipatorActivator,
                                       IReelAnimationActivator        wildActivator,
                                       IReelAnimationActivator        featureActivator,
                                       List<IconDescr>                wildIcons,
                                       IWildEnumerator                wildEnumerator) : base(engine,
                                                                                   lineModel,
                                                                                   lineRenderer,
                                                                                   animationName,
                                                                                   anticipatorActivator,
                                                                                   wildActivator,
                                                                                   featureActivator,
                                                                                   wildIcons,
                                                                                   wildEnumerator) { }
        #endregion

        #region Public methods
        /// <summary>
        /// Returns a sequence over batch 0 plus one batch per nonzero-index win line. The full list
        /// of wild reels is appended to every batch. viewReels is indexed as [reel][row], and the
        /// wild pass may overwrite whole columns of it, which the caller then sees.
        /// </summary>
        public override AbstractIntervalAction BuildRegularLineAnimation(List<Line>                 winLines,
                                                                         List<List<Int32>>          viewReels,
                                                                         ISpinConfig                config,
                                                                         IReelSoundModel            sounds)
        {
            var data  = new AnimationLinesData();
            var batch = new AnimationLinesDataItem();

            // Lines are looked up in the line model at LineIndex - 1, so a LineIndex of 0 never
            // reaches the model and is left out of batch 0.
            foreach (var line in winLines)
                if (line.LineIndex != 0)
                    batch.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));

            data.Add(batch);

            var startWilds = new List<AbstractIntervalAction>();
            var stopWilds  = new List<AbstractIntervalAction>();
            var wilds      = new List<Int32>();

            // The cast throws InvalidCastException unless the constructor received a
            // Slot76WildEnumerator, whose row-aware overloads are used below.
            var slot76WildEnumerator = (Slot76WildEnumerator)WildEnumerator;

            //wilds
            for (var reelIndex = 0; reelIndex < viewReels.Count; ++reelIndex)
            {
                var reel     = viewReels[reelIndex];
                var reelWild = -1;

                foreach (var iconDescr in WildIcons)
                {
                    var iconIndex = iconDescr.IconIndex;

                    // Only the first occurrence is found here. The loop below jumps past each wild
                    // block and searches again, so one reel can yield several wilds of the same
                    // icon.
                    var wildIndex = reel.IndexOf(iconIndex);

                    // ContainsReel gives the same answer on every pass for this reel, so a reel
                    // that no win line crosses never gets wild animations, whatever it shows.
                    while (wildIndex != -1 && ContainsReel(winLines, reelIndex))
                    {
                        var icon     = iconIndex;
                        var reel_    = reelIndex;
                        var windex_  = slot76WildEnumerator.GetIconIndex(icon, reelIndex, wildIndex, viewReels);
                        // Position is the top row of the wild block and can be negative when the
                        // block extends above the view. With WildSize 3 and a reel of [W, W, A],
                        // the enumerator returns 2 - 3 = -1.
                        var position = slot76WildEnumerator.GetIconPosition(icon, reelIndex, wildIndex, viewReels);

                        // A wild as tall as the reel turns the whole column into the wild icon
                        // inside viewReels itself. The exclusion pass and the animation plan
                        // therefore both see a fully wild reel.
                        if (WildEnumerator.WildSize == reel.Count)
                            for (var i = 0; i < reel.Count; ++i)
                                reel[i] = icon;

                        // One entry is added per wild block found, so a reel with two blocks
                        // appears twice in the list.
                        wilds.Add(reelIndex);

                        InsertWildAnimations(viewReels, startWilds, stopWilds, batch, reel_, position, windex_, wildIndex);

                        batch.IconsBatch.Add(new IconIndex(reelIndex, wildIndex, iconIndex));

                        // The search resumes just below the block: in the example above, -1 + 3 =
                        // 2, so scanning restarts at row 2. Once the next row is past the reel
                        // end, the loop stops.
                        reelWild  = position + WildEnumerator.WildSize;

                        wildIndex = reelWild < reel.Count ?
                                    reel.IndexOf(iconIndex, reelWild) : -1;
                    }
                }
            }

            // Adds one batch per win line with a nonzero index. winLines_ is recreated for each
            // line, so it only prevents the same line from being added twice while its cells are
            // checked against each wild icon.
            foreach (var line in winLines)
            {
                List<Line> winLines_ = new List<Line>();
                if (line.LineIndex != 0)
                {
                    foreach (var iconDescr in WildIcons)
                    {
                        foreach (var index in line.IconsIndexes)
                        {
                            // Icon indexes are flattened row by row, as index = row * reelCount +
                            // reel. With reelCount 5, index 7 is reel 2, row 1. Here difference
                            // holds the reel and differenc2 the row.
                            var difference = index % reelCount;
                            var differenc2 = index / reelCount;
                            if (viewReels[difference][differenc2] == iconDescr.IconIndex && !winLines_.Contains(line))
                            {
                                // The first wild icon found on the line selects the overload that
                                // takes a wild icon. Later matches on the same line are skipped by
                                // the Contains check.
                                batch = MakeExcludedLineDataItem(line, viewReels, iconDescr.IconIndex);
                                data.Add(batch);
                                winLines_.Add(line);
                            }
                        }
                    }

                    // A line that crosses no wild still gets its own batch, through the overload
                    // without an icon.
                    if (!winLines_.Contains(line))
                    {
                        batch = MakeExcludedLineDataItem(line, viewReels);
                        data.Add(batch);
                    }
                }
            }

            // Every batch, including batch 0, receives the same wild-reel list, so
            // StartLineAnimations can test Wilds.Count at any step.
            for (int i = 0; i < data.Count; i++)
            {
                data[i].Wilds.AddRange(wilds);
            }

            // The blink count passed on is config.BlinkIterations.
            return new SequenceInterval(
                MakeRegularLineSequenceActions(viewReels,
                                               startWilds,
                                               stopWilds,
                                               data,
                                               config,
                                               sounds,
                                               config.BlinkIterations));
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Runs the same wild scan as BuildRegularLineAnimation but records wild reels in
        /// data[0].Wilds and icons in the given item. data must already hold at least one batch, or
        /// data[0] throws. Full-height wilds also overwrite their column in viewReels here.
        /// </summary>
        protected override void BuildWildAnimations(List<List<Int32>>          viewReels,
                                                    List<Line>                 winLines, 
                                                    AnimationLinesData         data,
                                                    List<AbstractIntervalAction> startWilds,
                                                    List<AbstractIntervalAction> stopWilds,
                                                    AnimationLinesDataItem     item)
        {
            var slot76WildEnumerator = (Slot76WildEnumerator)WildEnumerator;

            for (var reel_index = 0; reel_index < viewReels.Count; ++reel_index)           // Iter reels
            {
                var reel = viewReels[reel_index];
                foreach (var iconDescr in WildIcons)
                {
                    var wild = reel.IndexOf(iconDescr.IconIndex);          // Get index of wild on the reel
                    while (wild != -1 && ContainsReel(winLines, reel_index))   // If it exists
                    {
                        var iconIndex = iconDescr.IconIndex;
                        var reel_ = reel_index;
                        var wildIndex = slot76WildEnumerator.GetIconIndex(iconIndex, reel_index, wild, viewReels);
                        var position = slot76WildEnumerator.GetIconPosition(iconIndex, reel_index, wild, viewReels);

                        if (WildEnumerator.WildSize == reel.Count)
                            for (var i = 0; i < reel.Count; ++i)
                                reel[i] = iconIndex;

                        data[0].Wilds.Add(reel_index);

                        InsertWildAnimations(viewReels, startWilds, stopWilds, item, reel_, position, wildIndex, wild);

                        item.IconsBatch.Add(new IconIndex(reel_index, wild, iconIndex));
                        
                        var reelWild = position + WildEnumerator.WildSize;
                        
                        wild = reelWild < reel.Count ?
                              reel.IndexOf(iconIndex, reelWild) : -1;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when any cell of any win line lies on the given reel, using the same
        /// row-major decoding (index % reelCount). An empty winLines list gives false, which
        /// suppresses all wild animations. Each call scans every cell of every line.
        /// </summary>
        private bool ContainsReel(List<Line> winLines, int reel)
        {
            foreach (var line in winLines)
                foreach (var icon in line.IconsIndexes)
                    if (icon % reelCount == reel)
                        return true;

            return false;
        }

        /// <summary>
        /// Runs three steps in order. First, every start-wild action runs in parallel. Second, the
        /// line animation (wrapped in RepeatInterval with 0 as its argument) runs together with the
        /// line sound, both using the blinkIterations argument. Third, every stop-wild action runs
        /// in parallel.
        /// </summary>
        protected override List<AbstractIntervalAction> MakeRegularLineSequenceActions(
                                            List<List<int>>              viewReels,
                                            List<AbstractIntervalAction> startWilds,
                                            List<AbstractIntervalAction> stopWilds,
                                            AnimationLinesData           data,
                                            ISpinConfig                  config,
                                            IReelSoundModel              sounds,
                                            int                          blinkIterations)
        {
            var actions = new List<AbstractIntervalAction>();

            actions.Add(new ParallelInterval(startWilds));

            actions.Add(new ParallelInterval(
                        new RepeatInterval(
                            StartLineAnimations(engine,
                                                lineRenderer,
                                                data,
                                                animationName,
                                                config.BlinkDuration,
                                                blinkIterations,
                                                WildIcons,
                                                (Slot76WildEnumerator)WildEnumerator,
                                                viewReels,
                                                wildActivator),
                                                0),
                        Sounds.StartLineSound(engine,
                                              data,
                                              animationName,
                                              config.BlinkDuration,
                                              blinkIterations,
                                              sounds,
                                              WildIcons,
                                              WildEnumerator,
                                              viewReels,
                                              wildActivator)));

            actions.Add(new ParallelInterval(stopWilds));

            return actions;
        }

        /// <summary>
        /// Runs the steps one after another: start wilds, win sound, line animation, stop wilds,
        /// then the win sound is stopped last. The line animation's blink count is read from
        /// config.BlinkIterations rather than from the blinkIterations argument.
        /// </summary>
        protected override List<AbstractIntervalAction> MakeSequenceActions(
                                            List<List<int>>              viewReels,
                                            List<AbstractIntervalAction> startWilds,
                                            List<AbstractIntervalAction> stopWilds,
                                            AnimationLinesData           data,
                                            ISpinConfig                  config,
                                            IReelSoundModel              sounds,
                                            int                          blinkIterations)
        {
            return new List<AbstractIntervalAction>()
            {
                new ParallelInterval(startWilds),
                Sounds.Play(sounds.GetWinSound()),
                StartLineAnimations(engine,
                                    lineRenderer,
                                    data,
                                    animationName,
                                    config.BlinkDuration,
                                    config.BlinkIterations,
                                    WildIcons,
                                    (Slot76WildEnumerator)WildEnumerator,
                                    viewReels,
                                    wildActivator),
                new ParallelInterval(stopWilds),
                Sounds.Stop(sounds.GetWinSound())
            };
        }

        /// <summary>
        /// Measures the first run of wild in the reel and maps it to a row. A run of 4 gives 2. A
        /// run of 3 gives 3 when the reel does not start with wild and 1 when it does. Anything
        /// else gives -2. Example: [A, W, W, W] has a run of 3 not starting at row 0, so the result
        /// is 3. Rows are never negative, so -2 never matches a row in the callers' boundary test.
        /// </summary>
        private static int GetBoundaryLine(List<int> viewReel, int wild)
        {
            var wildCount = viewReel.SkipWhile((p) => p != wild)
                               .TakeWhile((p) => p == wild)
                               .Count();

            if (wildCount == 4)
                return 2;

            if (wildCount == 3)
            {
                if (viewReel[0] != wild)
                    return 3;

                return 1;
            }

            return -2;
        }

        /// <summary>
        /// Needs at least one batch, since animationData[0] is read unconditionally. Batch 0 draws
        /// all its lines, starts cycle animations on its wilds and runs the blink. Each later batch
        /// does the following in order: stops wilds that left, starts wilds that arrived, starts
        /// icon animations, draws its lines, blinks, stops its icons and clears the lines.
        /// </summary>
        public static AbstractIntervalAction StartLineAnimations(ReelEngine engine, 
                                                                 IReelsLinesObject renderer,
                                                                 AnimationLinesData animationData,
                                                                 string animation,
                                                                 float blinkDuration,
                                                                 int blinkIterations,
                                                                 List<IconDescr> wildIcons,
                                                                 Slot76WildEnumerator wildEnumerator,
                                                                 List<List<int>> viewReels,
                                                                 IReelAnimationActivator wildActivator = null)
        {
            float animDuration  = 0.0f;
            // One blink action object is reused for every step and wrapped per step when a
            // duration is known.
            var animationOutcome = ActionPlans.Line.Blink(renderer, blinkDuration, blinkIterations);

            var    animationActions = new List<AbstractIntervalAction>();
            // Batch 0 is shown only when it has lines. Otherwise the sequence begins with batch 1.
            if (animationData[0].LinesBatch.Count > 0)
            {
                animationActions.Add(ActionPlans.Line.AddLinesToDraw(renderer, animationData[0].LinesBatch));

                if (wildActivator != null && animationData[0].Wilds.Count > 0)
                {
                    // The first wild in batch 0 sets the step length through its cycle animation
                    // duration. If none is found, animDuration stays 0 and the blink runs untimed.
                    IconIndex wildIconIndex = null;
                    foreach (var icon in animationData[0].IconsBatch)
                    {
                        if (wildIcons.Any(p => p.IconIndex == icon.DrawableIndex))
                        {
                            wildIconIndex = icon;
                            break;
                        }
                    }
                    if (wildIconIndex != null)
                    {
                        animDuration = wildActivator.AnimationDuration(wildIconIndex.Reel, wildIconIndex.Line, wildIconIndex.DrawableIndex, WildActivator.CycleAnimation);
                    }
                    // This is wrapped in an action so the wilds start when the sequence reaches
                    // this step, not while the plan is being built.
                    animationActions.Add(new FuncIntervalAction(() =>
                    {
                        for (var w = 0; w < animationData[0].Wilds.Count; w++)
                        {
                            var wild = animationData[0].Wilds[w];
                            foreach (var icon in animationData[0].IconsBatch.FindAll(p => p.Reel == wild))
                            {
                                var iconIndex = wildEnumerator.GetIconIndex(icon.DrawableIndex, icon.Reel, icon.Line, viewReels);
                                var iconPosition = wildEnumerator.GetIconPosition(icon.DrawableIndex, icon.Reel, icon.Line, viewReels);
                                wildActivator.Start(icon.Reel, iconPosition, iconIndex, WildActivator.CycleAnimation);
                            }
                        }
                    }));
                }
                // When animDuration is above 0, the blink is wrapped in a TimedIntervalAction with
                // that duration; otherwise the blink runs as built.
                animationActions.Add(animDuration > 0 ? new TimedIntervalAction(animationOutcome, animDuration)
                    : animationOutcome);
            }
                // Animate icons & lines
            for (int i = 1; i < animationData.Count; ++i)
            {
                animDuration = 0;

                // After the two ExceptWith calls, current holds icons shown in the previous batch
                // but not this one (to stop), and inverse holds icons new in this batch (to
                // start). inverse is reduced by the previous batch's list rather than by current,
                // because current has already lost the shared icons. Membership follows
                // IconIndex's own equality.
                var current = new HashSet<IconIndex>(animationData[i - 1].IconsBatch);
                var inverse = new HashSet<IconIndex>(animationData[i].IconsBatch);

                current.ExceptWith(inverse);
                inverse.ExceptWith(animationData[i - 1].IconsBatch);

                foreach (var icon in current)
                {
                    var iconIndex = icon.DrawableIndex;
                    if (wildIcons.Any(p => p.IconIndex == iconIndex))
                    {
                        if (wildActivator != null)
                        {
                            var reel = icon.Reel;
                            var line = icon.Line;
                            var wildIndex = wildEnumerator.GetIconIndex(icon.DrawableIndex, reel, line, viewReels);
                            var wildPosition = wildEnumerator.GetIconPosition(icon.DrawableIndex, reel, line, viewReels);

                            // When the cell above holds the same wild and neither that row nor
                            // this one is the boundary row, the position is recomputed. The loop
                            // below keeps overwriting wildPosition down to row 0, so the topmost
                            // matching row at or above this one wins. At row 0, wildAbove is -1
                            // and no recompute happens.
                            var lineAbove = line > 0 ? line - 1 : line;
                            var wildAbove = lineAbove != line ? viewReels[reel][lineAbove] : -1;
                            var bound = GetBoundaryLine(viewReels[reel], wildIndex);

                            if (wildAbove == icon.DrawableIndex && lineAbove != bound && line != bound)
                            {
                                for (int l = line; l >= 0; --l)
                                    if (viewReels[reel][l] == icon.DrawableIndex)
                                        wildPosition = wildEnumerator.GetIconPosition(icon.DrawableIndex, reel, l, viewReels);
                            }

                            // reel, wildPosition and wildIndex are declared inside the loop, so
                            // each closure keeps the values of its own icon.
                            animationActions.Add(new FuncIntervalAction(() => wildActivator.Stop(reel, wildPosition, wildIndex, WildActivator.CycleAnimation)));
                        }
                    }
                }

                // Starts the wilds that are new in this batch, using the same index, position and
                // above-row rules as the stop pass.
                foreach (var icon in inverse)
                {
                    var iconIndex = icon.DrawableIndex;
                    if (wildIcons.Any(p => p.IconIndex == iconIndex))
                    {
                        if (wildActivator != null)
                        {
                            var reel = icon.Reel;
                            var line = icon.Line;
                            var wildIndex = wildEnumerator.GetIconIndex(icon.DrawableIndex, reel, line, viewReels);
                            var wildPosition = wildEnumerator.GetIconPosition(icon.DrawableIndex, reel, line, viewReels);

                            var lineAbove = line > 0 ? line - 1 : line;
                            var wildAbove = lineAbove != line ? viewReels[reel][lineAbove] : -1;
                            var bound = GetBoundaryLine(viewReels[reel], wildIndex);

                            if (wildAbove == icon.DrawableIndex && lineAbove != bound && line != bound)
                            {
                                for (int l = line; l >= 0; --l)
                                    if (viewReels[reel][l] == icon.DrawableIndex)
                                        wildPosition = wildEnumerator.GetIconPosition(icon.DrawableIndex, reel, l, viewReels);
                            }

                            animationActions.Add(new FuncIntervalAction(() => wildActivator.Start(reel, wildPosition, wildIndex, WildActivator.CycleAnimation), false));
                        }
                    }
                }

                // animDuration is overwritten as icons are visited. An animated icon can raise it
                // to its own animation's DurationInMilliseconds, but when the batch has wilds and
                // an activator, the first wild's cycle duration replaces it. A non-animated icon
                // sets it to its own cycle duration. The value left after the last icon sets the
                // step length.
                foreach (var iconInfo in animationData[i].IconsBatch)
                {
                    if (iconInfo.IsAnimated)
                    {
                        var icon = engine.IconModel.Icon(iconInfo.DrawableIndex, true, iconInfo.Reel);
                        AbstractIntervalAction action;

                        if (icon != null && icon.GetActions().TryGetValue(animation, out action)
                            && action.DurationInMilliseconds > animDuration)
                        {
                            animDuration = action.DurationInMilliseconds;
                        }
                        if (animationData[i].Wilds.Count > 0 && wildActivator != null)
                        {
                            var wildIcon = animationData[i].IconsBatch.FindAll(p => wildIcons.Any(wild => wild.IconIndex == p.DrawableIndex)).FirstOrDefault();
                            if (wildIcon != null)
                            {
                                animDuration = wildActivator.AnimationDuration(wildIcon.Reel, wildIcon.Line, wildIcon.DrawableIndex, WildActivator.CycleAnimation);
                            }
                        }
                        // Icon animation always runs under the name "repeated"; the animation
                        // argument only supplies durations above.
                        animationActions.Add(ActionPlans.Line.StartAnimationOnIcon(engine, iconInfo.Reel, iconInfo.Line, "repeated"));
                    }
                    else if (wildActivator != null)
                    {
                        animDuration = wildActivator.AnimationDuration(iconInfo.Reel, iconInfo.Line, iconInfo.DrawableIndex, WildActivator.CycleAnimation);
                    }
                }

                animationActions.Add(ActionPlans.Line.AddLinesToDraw(renderer, animationData[i].LinesBatch));

                animationActions.Add(animDuration > 0 ? new TimedIntervalAction(animationOutcome, animDuration)
                                    : animationOutcome);

                // Every icon of the batch is stopped and the lines cleared, so the next batch
                // starts from an empty line set.
                foreach (var iconInfo in animationData[i].IconsBatch)
                {
                    animationActions.Add(ActionPlans.Line.StopAnimationOnIcon(engine, iconInfo.Reel, iconInfo.Line, "repeated"));
                }

                animationActions.Add(ActionPlans.Line.ClearLines(renderer));
            }

            // With no actions, an EmptyIntervalAction(0) is returned instead of an empty
            // SequenceInterval.
            return animationActions.Count <= 0 ? (AbstractIntervalAction)new EmptyIntervalAction(0) :
                new SequenceInterval(animationActions);
        }
        #endregion
    }
}
