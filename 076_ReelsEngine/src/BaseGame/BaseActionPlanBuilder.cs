/*
 * Builds the timed action plans that run a slot game's base mode: spin start, regular or
 * anticipated reel stops, and the win presentations for paylines, bonus cells, scatters, free
 * spins and auto spins. Each public Build method assembles interval actions into a
 * SequenceInterval, so steps run one after another, and ParallelInterval groups wild start or stop
 * actions that run together. Win cells arrive as flat indexes decoded with the cached reel count
 * into reel and row, and line geometry comes from the line model. The wild scans write into the
 * caller's viewReels, so later steps of the same build see the changed grid.
 */
namespace ReelsEngine.BaseGame
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lines;
    using Evtero;
    using Evtero.Actions;
    using Evtero.Actions.Interval;
    using Evtero.Graphics;
    using Evtero.Graphics.Primitives;
    using Evtero.Polyline;
    using ReelsSceneObjects;
    using Config;
    using ReelNetAPI;
    using Line = ReelNetAPI.Line;


    /// <summary>
    /// Overridable steps let subclasses change bounds, draw ids, the wild scan or the final action
    /// lists without touching the public plans.
    /// </summary>
    public class BaseActionPlanBuilder : AbstractActionPlanBuilder /// base game action plans
    {
        #region Fields
        /// <summary>
        /// Gives the spin actions the reels and supplies the reel config read when building and
        /// when anticipator animations are stopped.
        /// </summary>
        protected ReelEngine engine;
        protected ILineModel lineModel;
        protected IReelsLinesObject lineRenderer;
        protected string animationName;
        /// <summary>
        /// Indexed in step with IAnticipationConfig.AnticipationIcons and AnticipationReels;
        /// BuildStopAnticipatorAnimations needs at least that many activators.
        /// </summary>
        protected IList<IReelAnimationActivator> anticipatorActivator;        
        /// <summary>
        /// May be null, and then no wild animation is built or stopped; the wild scans test it
        /// before creating any action.
        /// </summary>
        protected IReelAnimationActivator wildActivator;
        protected IReelAnimationActivator featureActivator;
        /// <summary>
        /// Cached once at construction to decode flat cell indexes: index % reelCount is the reel
        /// and index / reelCount is the row, so with 5 reels index 7 is reel 2, row 1.
        /// </summary>
        protected int reelCount;
        /// <summary>
        /// One excluder per builder, reused for every line cut out in MakeExcludedLineDataItem.
        /// </summary>
        protected PolylineExcluder lineExcluder;
        protected List<IconDescr> WildIcons;
        /// <summary>
        /// Supplies WildSize, compared against a column's row count to decide whether a wild fills
        /// the whole reel, and the position and index passed to the wild activator.
        /// </summary>
        protected IWildEnumerator WildEnumerator;
        #endregion

        public BaseActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator)
        {
            this.engine = engine;
            this.reelCount = engine.ReelConfig.ReelCount;
            this.lineModel = lineModel;
            this.lineRenderer = lineRenderer;
            this.animationName = animationName;            
            this.anticipatorActivator = anticipatorActivator;
            this.wildActivator = wildActivator;
            this.featureActivator = featureActivator;
            this.WildIcons = wildIcons;
            this.WildEnumerator = wildEnumerator;
            this.lineExcluder = new PolylineExcluder();
        }

        /// <summary>
        /// Steps run strictly in order: leftover wild and anticipator animations end and lines are
        /// cleared before the looping spin sound starts and the reels accelerate to the configured
        /// vertical speed.
        /// </summary>
        public virtual AbstractIntervalAction BuildStartSpinPlan(ISpinConfig config, IReelSoundModel sounds, IAnticipationConfig anticipatorConfig)
        {
            return new SequenceInterval(
                BuildStopWildPlan(),
                BuildStopAnticipatorAnimations(anticipatorConfig),
				ActionPlans.Line.ClearLines(lineRenderer),
                ActionPlans.Sounds.PlayLooping(sounds.GetStartSpinSound()),
                ActionPlans.Spin.SpinStart(engine, config.SpinStartDelay, new Vector2D(0, (float)config.SpinSpeed),
                    config.AccelerationDuration)
            );
        }

        public virtual AbstractIntervalAction BuildStopWildPlan()
        {
            // The null check runs when the action executes, not when the plan is built.
            return new FuncIntervalAction(
                    () =>
                    {
                        if(wildActivator != null)
                            wildActivator.Deinitialize();
                    });
        }
        /// <summary>
        /// The spin sound fades only after the stop action for all reels has finished.
        /// </summary>
        public virtual AbstractIntervalAction BuildStopRegularSpinPlan(List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            return new SequenceInterval(
                ActionPlans.Spin.RegularSpinStop(engine, config.SpinStopDelay, viewReels, sounds),
                ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound())
            );
        }

        public virtual AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels,
            IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            return new SequenceInterval(
                new List<AbstractIntervalAction>
                {
                    ActionPlans.Spin.AnticipationSpinStop(engine, viewReels, config, spinConfig,
                        anticipatorActivator, sounds),
                    ActionPlans.Sounds.FadeStop(sounds.GetStartSpinSound())
                }
            );
        }

        /// <summary>
        /// The loops run only when the action executes, reading the reel count from the engine at
        /// that time. For every reel, each anticipation entry i whose AnticipationReels[i] lists
        /// that reel has activator i stopped with that entry's icon and -1 as the third argument.
        /// </summary>
        public virtual AbstractIntervalAction BuildStopAnticipatorAnimations(IAnticipationConfig config)
        {
            return new FuncIntervalAction(() =>
            {
                if(anticipatorActivator != null)
				    for (int reel = 0; reel < engine.ReelConfig.ReelCount; ++reel)
					    for (int i = 0; i < config.AnticipationIcons.Length; ++i)
						    if(Array.IndexOf(config.AnticipationReels[i], reel) != -1)
							    anticipatorActivator[i].Stop(reel, i, -1, config.AnticipationIcons[i]);
            });
        }
        #region virtual functions
        
        /// <summary>
        /// Default hook adds nothing between the wild starts and the line animations in the three
        /// Make...Actions lists.
        /// </summary>
        protected virtual AbstractIntervalAction BuildAnimationBeforeLinesPlay()
        {
            return new EmptyIntervalAction();
        }

        /// <summary>
        /// Full-size wilds use the reel-wide bound line and outline; any other cell uses the bound
        /// of its own cell.
        /// </summary>
        protected virtual Tuple<ColoringLine, PolylinePoints> GetBoundParams(bool isWildFulSize, int reelIndex, int icon, int drawId)
        {
            if (isWildFulSize)
            {
                return new Tuple<ColoringLine, PolylinePoints>(lineModel.GetReelBoundLine(reelIndex, icon), lineModel.GetReelBoundLineData(reelIndex, icon));
            }
            return new Tuple<ColoringLine, PolylinePoints>(lineModel.GetSymbolBoundLine(icon), lineModel.GetSymbolBoundLineData(icon));
        }

        /// <summary>
        /// Builds the data for one win line: every cell becomes an icon entry and a bound outline
        /// tinted with the colour of the line's first vertex, and each bound is cut from the line's
        /// polyline in turn. The remaining segments close the batch as one white polyline of the
        /// line's width.
        /// </summary>
        protected virtual AnimationLinesDataItem MakeExcludedLineDataItem(
            Line winLine, List<List<int>> viewReels, int wildIconIndex = -1)
        {
            var data = new AnimationLinesDataItem();

			// Win line numbers start at 1 while the line model is zero-based, so LineIndex 3 reads
			// model entry 2.
			int index = winLine.LineIndex - 1;
            var polyData = lineModel.GetLineData(index);
            var color = lineModel.GetLine(index).Line.Vertices[0].Color;
            var width = lineModel.GetLine(index).Line.Width;
            foreach (var line in winLine.IconsIndexes)
            {
                var reel = line%reelCount;
                var j = line/reelCount;
                var drawId = GetDrawId(viewReels, reel, j);
                var reelsCount = viewReels[reel].Count;
                // A cell counts as full-sized only when it shows the requested wild and WildSize
                // equals this column's row count; with the default wildIconIndex of -1 no cell
                // qualifies unless a draw id is -1.
                var isFullSized = drawId == wildIconIndex && WildEnumerator.WildSize == reelsCount;
                data.IconsBatch.Add(isFullSized ? new IconIndex(reel, j, drawId, false) : new IconIndex(reel, j, drawId));
                // Receives the flat cell index as the icon argument, which the line model uses to
                // find that cell's bound.
                var boundParams = GetBoundParams(isFullSized, reel, line, drawId);
                boundParams.Item1.Color = color;
                // Each exclusion starts from the polyline left by the previous cell, so all cells
                // of the line end up cut out of one path.
                polyData = lineExcluder.Exclude(polyData, boundParams.Item2);
                data.LinesBatch.Add(new ColoringLine(boundParams.Item1));
            }
            data.LinesBatch.Add(new ColoringLine(Color.White,
                new Polyline(polyData.Points, width)));
            return data;
        }

        /// <summary>
        /// Hook for where a cell's draw id comes from; by default it is read straight from the
        /// visible grid.
        /// </summary>
        protected virtual int GetDrawId(List<List<int>> viewReels, int reelIndex, int lineIndex)
        {
            return viewReels[reelIndex][lineIndex];
        }

        /// <summary>
        /// True when any cell of any win line lies on the given reel at one of the listed rows;
        /// with no win lines or an empty row list it is false.
        /// </summary>
        protected virtual bool ContainsReel(List<Line> winLines, List<List<int>> viewReels, int reel, List<int> wildIndxes)
        {
            foreach (var line in winLines)
            {
                foreach (var icon in line.IconsIndexes)
                {
                    var reelIndx = icon % reelCount;
                    var lineIndx = icon / reelCount;
                    if (reelIndx == reel && wildIndxes.Contains(lineIndx))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Produces a first data item holding every payline and all wild icons, then one item per
        /// payline with its cells cut out, and stamps the list of wild reels onto every item before
        /// building the regular sequence.
        /// </summary>
        public virtual AbstractIntervalAction BuildRegularLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
			var data = new AnimationLinesData();
            var dataItem = new AnimationLinesDataItem();
            foreach (var line in winLines)
            {
                // Lines numbered 0 have no model line, so they add cells but no drawn path.
                if (line.LineIndex != 0)
                    dataItem.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
            }
            data.Add(dataItem);

			var startWilds = new List<AbstractIntervalAction>();
			var stopWilds = new List<AbstractIntervalAction>();
			var wilds = new List<int>();
			
            // Scans every reel, wild type and row for the top of a run of that wild. A row starts
            // a run when it shows the wild and the row above differs; row 0 always has d = -1.
            // Example: column [4, 9, 9] with wild 9 starts a run at row 1 of length 2, and rows 1
            // and 2 are then checked against the win lines.
            for (int reel = 0; reel < viewReels.Count; ++reel)
            {
                foreach(var bigWild in WildIcons)
                {
                    for (int source = 0; source < viewReels[reel].Count; ++source)
                    {
                        var closureStart = source;
                        var closureWild = bigWild.IconIndex;
                        var dest = (source > 0 ? source - 1 : source);
                        var s = viewReels[reel][closureStart];
                        var d = (closureStart != dest ? viewReels[reel][dest] : -1);
                        var count = viewReels[reel].Count;
						// Counts the consecutive wild cells from this row downwards, giving the
						// run length passed to GetIconPosition.
						var wildDescription = viewReels[reel].GetRange(closureStart, count - closureStart).TakeWhile(p => p == closureWild).ToList();
						var wildIndexes = GetWildIndexes(closureStart, count);
						var position = wildDescription.Count();
						if ((closureStart != -1) && ContainsReel(winLines, viewReels, reel, wildIndexes) && (s != d) && (s == bigWild.IconIndex) && wildActivator != null)
						{
							var closureReel = reel;
							var wildPosition = WildEnumerator.GetIconPosition(source, position);
							var wildIndex = WildEnumerator.GetIconIndex(bigWild.IconIndex, reel, viewReels);
							// A wild as tall as the reel that is not long is spread over the whole
							// column of the caller's grid; later rows of this reel then match the
							// row above and start no new run, and the exclusion pass below sees
							// every cell as wild.
							if(WildEnumerator.WildSize == count && !bigWild.IsLong)
							{
								for(int w = 0; w < viewReels[closureReel].Count; ++w)
									viewReels[reel][w] = bigWild.IconIndex;
							}
							// Adds one entry for each run found, so a reel with two separate runs
							// appears twice.
							wilds.Add(reel);
							InsertWildAnimations(viewReels, startWilds, stopWilds, dataItem, closureReel, wildPosition, wildIndex, closureStart);
							dataItem.IconsBatch.Add(new IconIndex(reel, source, closureWild));
						}
                    }
                }
            }
			/// excluding separated lines
            foreach (var line in winLines)
            {
                var lineIndexes = new List<Line>();
                if (line.LineIndex != 0)
                {
                    foreach (var bigWild in WildIcons)
                    {
                        foreach (var icon in line.IconsIndexes)
                        {
                            var reelIndx = icon%reelCount;
                            var lineIndx = icon/reelCount;
                            if (viewReels[reelIndx][lineIndx] == bigWild.IconIndex && !lineIndexes.Contains(line))
                            {
                                dataItem = MakeExcludedLineDataItem(line, viewReels, bigWild.IconIndex);
                                data.Add(dataItem);
                                lineIndexes.Add(line);
                            }
                        }
                    }
                    // Lines touching no wild get a plain excluded item with no full-sized cells.
                    if (!lineIndexes.Contains(line))
                    {
                        dataItem = MakeExcludedLineDataItem(line, viewReels);
                        data.Add(dataItem);
                    }
                }
            }
            // Every item, including the combined first one, carries the same list of wild reels
            // for the line animation.
            for (int i = 0; i < data.Count; ++i)
                data[i].Wilds.AddRange(wilds);
			
            return new SequenceInterval(MakeRegularLineSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, config.BlinkIterations));
        }

        /// <summary>
        /// Empty hook, run after each wild's start animation delay.
        /// </summary>
        protected virtual void StartAdditionalWildAnimation(List<List<int>> viewReels)
        {
        }

        /// <summary>
        /// Highlights lines whose first cell shows icon 0: the Select maps each cell to 0 or -1 and
        /// FirstOrDefault reads only the first, so later cells never decide. A line with no cells
        /// yields the default 0 and adds nothing.
        /// </summary>
        public virtual AbstractIntervalAction BuildBonusLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
          var data = new AnimationLinesData();
            var dataItem = new AnimationLinesDataItem();
            var iconIndexes = new List<int>();
            foreach (var line in winLines)
            {
                if (line.IconsIndexes.Select(p => { var id = viewReels[p % reelCount][p / reelCount];
                    if (id == 0)
                        return id;
                    return -1; }).FirstOrDefault() == 0)
                    iconIndexes.AddRange(line.IconsIndexes);
                if (line.LineIndex != 0)
                    dataItem.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
            }
            data.Add(dataItem);
            // A second item follows the all-lines item, tracing a yellow bound around each
            // collected cell and adding its icon.
            dataItem = new AnimationLinesDataItem();
            foreach (var line in iconIndexes)
            {
                dataItem.LinesBatch.Add(new ColoringLine(Color.Yellow, lineModel.GetSymbolBoundLine(line).Line));
                var reel = line%reelCount;
                var j = line/reelCount;
                var drawId = viewReels[reel][j];
                dataItem.IconsBatch.Add(new IconIndex(reel, j, drawId));
            }
            data.Add(dataItem);
            // Bonus wins start no wild animations, so empty start and stop lists are passed.
            return new SequenceInterval(MakeCustomSequenceActions (viewReels, new List<AbstractIntervalAction>(), new List<AbstractIntervalAction>(), data, config, sounds, config.BlinkIterations));
        }

        /// <summary>
        /// The first item holds all paylines plus any wild runs, and the second item outlines in
        /// yellow the cells of the first win line numbered 0.
        /// </summary>
        public virtual AbstractIntervalAction BuildScatterLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
            var data = new AnimationLinesData();
            var dataItem = new AnimationLinesDataItem();
            foreach (var line in winLines)
            {
                if (line.LineIndex != 0)
                    dataItem.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
            }
            data.Add(dataItem);
            // Stays null when no win line is numbered 0, and the second item is then added empty.
            List<int> iconIndexes = null;
            for(int i = 0; i < winLines.Count; ++i)
            {
                if(winLines[i].LineIndex == 0)
                {
                    iconIndexes = winLines[i].IconsIndexes;
                    break;
                }
            }
            var startWilds = new List<AbstractIntervalAction>();
            var stopWilds = new List<AbstractIntervalAction>();
            // The wild scan writes into data[0] and the first item; dataItem is replaced only
            // afterwards so the wilds land in the all-lines item.
            BuildWildAnimations(viewReels, winLines, data, startWilds, stopWilds, dataItem);
            dataItem = new AnimationLinesDataItem();
            if(iconIndexes != null)
            {
                foreach (var line in iconIndexes)
                {
                    dataItem.LinesBatch.Add(new ColoringLine(Color.Yellow, lineModel.GetSymbolBoundLine(line).Line));
                    var reel = line%reelCount;
                    var j = line/reelCount;
                    var drawId = viewReels[reel][j];
                    dataItem.IconsBatch.Add(new IconIndex(reel, j, drawId));
                }
            }
            data.Add(dataItem);
            return new SequenceInterval(MakeScatterSequenceActions(viewReels, config, sounds, startWilds, stopWilds, data));
        }

        /// <summary>
        /// Hook for the final scatter action list; by default the same list as the bonus plan with
        /// the configured blink count.
        /// </summary>
        protected virtual List<AbstractIntervalAction> MakeScatterSequenceActions(List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds, 
            List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data)
        {
            return MakeCustomSequenceActions (viewReels, startWilds, stopWilds, data, config, sounds, config.BlinkIterations);
        }

        public virtual AbstractIntervalAction BuildFreeSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            // An empty win list gives only the no-win delay instead of an animation.
            if (!CheckWinLinesEnabled(winLines, viewReels))
                return ActionPlans.Delay(config.NoWinDelay);
			var data = new AnimationLinesData();
            var dataItem = new AnimationLinesDataItem();
            foreach (var line in winLines)
            {
                if (line.LineIndex != 0)
                    dataItem.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
            }
            data.Add(dataItem);
			var startWilds = new List<AbstractIntervalAction>();
			var stopWilds = new List<AbstractIntervalAction>();			
			BuildWildAnimations(viewReels, winLines, data, startWilds, stopWilds, dataItem);
            return new SequenceInterval(MakeSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, config.BlinkIterations));
        }

        /// <summary>
        /// Same plan as free spins except the lines blink once instead of BlinkIterations times.
        /// </summary>
        public virtual AbstractIntervalAction BuildAutoSpinsLineAnimation(List<Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
        {
            if (!CheckWinLinesEnabled(winLines, viewReels))
                return ActionPlans.Delay(config.NoWinDelay);
			var data = new AnimationLinesData();
            var dataItem = new AnimationLinesDataItem();
            foreach (var line in winLines)
            {
                if (line.LineIndex != 0)
                    dataItem.LinesBatch.Add(lineModel.GetLine(line.LineIndex - 1));
            }
            data.Add(dataItem);
			var startWilds = new List<AbstractIntervalAction>();
			var stopWilds = new List<AbstractIntervalAction>();			
			BuildWildAnimations(viewReels, winLines, data, startWilds, stopWilds, dataItem);
            return new SequenceInterval(MakeSequenceActions(viewReels, startWilds, stopWilds, data, config, sounds, 1));
        }

        /// <summary>
        /// UseAnticipation chooses between the anticipated stop and the regular stop plan.
        /// </summary>
        public virtual AbstractIntervalAction CheckAnticipationsBehavior(List<List<int>> viewReels, IAnticipationConfig anticipationConfig, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            if (spinConfig.UseAnticipation)
                return BuildStopAnticipatedSpinPlan(viewReels, anticipationConfig, spinConfig, sounds);
            return BuildStopRegularSpinPlan(viewReels, spinConfig, sounds);
        }

        /// <summary>
        /// Free spins stop the reels exactly as the base game does unless overridden.
        /// </summary>
        public virtual AbstractIntervalAction StopFreeSpinBehavior(List<List<int>> viewReels, IAnticipationConfig anticipationConfig, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            return CheckAnticipationsBehavior(viewReels, anticipationConfig, spinConfig, sounds);
        }

        /// <summary>
        /// Same run scan as BuildRegularLineAnimation, but the wild reels go straight into
        /// data[0].Wilds and the icons into the given item; no per-line exclusion items are built.
        /// </summary>
        protected virtual void BuildWildAnimations(List<List<int>> viewReels, List<Line> winLines,AnimationLinesData data,
         List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesDataItem item)
        {
            for (int reel = 0; reel < viewReels.Count; ++reel)
            {
                foreach(var bigWild in WildIcons)
                {
                    for (int source = 0; source < viewReels[reel].Count; ++source)
                    {
						var closureStart = source;
                        var closureWild = bigWild.IconIndex;
                        var dest = (source > 0 ? source - 1 : source);
                        var s = viewReels[reel][closureStart];
                        var d = (closureStart != dest ? viewReels[reel][dest] : -1);
                        var count = viewReels[reel].Count;
						var wildDescription = viewReels[reel].GetRange(closureStart, count - closureStart).TakeWhile(p => p == closureWild).ToList();
						var wildIndexes = GetWildIndexes(closureStart, count);
						var position = wildDescription.Count();
						if ((closureStart != -1) && ContainsReel(winLines, viewReels, reel, wildIndexes) && (s != d) && (s == bigWild.IconIndex) && wildActivator != null)
						{
							var closureReel = reel;
							var wildPosition = WildEnumerator.GetIconPosition(source, position);
							var wildIndex = WildEnumerator.GetIconIndex(bigWild.IconIndex, reel, viewReels);
							if(WildEnumerator.WildSize == count && !bigWild.IsLong)
							{
								for(int w = 0; w < viewReels[closureReel].Count; ++w)
									viewReels[reel][w] = bigWild.IconIndex;
							}
							data[0].Wilds.Add(reel);
							InsertWildAnimations(viewReels, startWilds, stopWilds, item, closureReel, wildPosition, wildIndex, closureStart);
							item.IconsBatch.Add(new IconIndex(reel, source, closureWild));
						}
                    }
                }
            }
        }

		/// <summary>
		/// Each wild run adds two parallel start actions and one stop action. The animation length
		/// is asked of the activator while the plan is built, and after that delay the additional
		/// wild hook runs. The lineIndex parameter receives the run's starting row.
		/// </summary>
		protected virtual void InsertWildAnimations(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesDataItem item, int closureReel, int wildPosition, int wildIndex, int lineIndex)
		{
			startWilds.Add(new FuncIntervalAction(() =>
            {
                wildActivator.Start(closureReel, wildPosition, wildIndex, lineIndex);
            }));
            startWilds.Add(new SequenceInterval(ActionPlans.Delay(
                wildActivator.AnimationDuration(closureReel, wildPosition, wildIndex, lineIndex)),
                new FuncIntervalAction(() => { StartAdditionalWildAnimation(viewReels); })));
			
            stopWilds.Add(new FuncIntervalAction(() =>
            {
                wildActivator.Stop(closureReel, wildPosition, wildIndex, lineIndex);
            }));
		}

        /// <summary>
        /// Rows from lineIndex up to lineCount - 1, so (1, 3) gives [1, 2] and equal arguments give
        /// an empty list.
        /// </summary>
        protected virtual List<int> GetWildIndexes(int lineIndex, int lineCount)
        {
            return Enumerable.Range(lineIndex, lineCount - lineIndex).ToList();
        }

        /// <summary>
        /// Overridable test of whether there is anything to animate; by default only whether any
        /// win line exists.
        /// </summary>
        protected virtual bool CheckWinLinesEnabled(List<Line> winLines, List<List<int>> viewReels)
        {
            return (winLines.Count > 0);
        }

        /// <summary>
        /// Order: all wild starts together, the pre-lines hook, the win sound, the line animations,
        /// all wild stops together, then the win sound is stopped.
        /// </summary>
        protected virtual List<AbstractIntervalAction> MakeSequenceActions(List<List<int>> viewReels, List<AbstractIntervalAction> startWilds,
                                                                  List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            return new List<AbstractIntervalAction>
            {
                new ParallelInterval(startWilds),
                BuildAnimationBeforeLinesPlay(),
                ActionPlans.Sounds.Play(sounds.GetWinSound()),
                ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data,
                    animationName, config.BlinkDuration, blinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator),
                new ParallelInterval(stopWilds),
                ActionPlans.Sounds.Stop(sounds.GetWinSound())
            };
        }

        /// <summary>
        /// Stops the spin sound first, then runs the line animations and their line sounds
        /// together, ending with the wild stops.
        /// </summary>
        protected virtual List<AbstractIntervalAction> MakeCustomSequenceActions (
            List<List<int>> viewReels, List<AbstractIntervalAction> startWilds,
            List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            var actions = new List<AbstractIntervalAction>();
            actions.Add(ActionPlans.Sounds.Stop(sounds.GetStartSpinSound()));
            actions.Add(new ParallelInterval(startWilds));
            actions.Add(BuildAnimationBeforeLinesPlay());
            actions.Add(new ParallelInterval(
                ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data,
                    animationName, config.BlinkDuration, blinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator),
                ActionPlans.Sounds.StartLineSound(engine, data,
                    animationName, config.BlinkDuration, blinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator)
            ));
             actions.Add(new ParallelInterval(stopWilds));
             return actions;
        }

        /// <summary>
        /// Like the custom list but without stopping the spin sound, and the line animation is
        /// wrapped in one more parallel group alongside its line sound.
        /// </summary>
        protected virtual List<AbstractIntervalAction> MakeRegularLineSequenceActions (List<List<int>> viewReels, List<AbstractIntervalAction> startWilds, List<AbstractIntervalAction> stopWilds, AnimationLinesData data, ISpinConfig config, IReelSoundModel sounds, int blinkIterations)
        {
            var actions = new List<AbstractIntervalAction>();
            actions.Add(new ParallelInterval(startWilds));
            actions.Add(BuildAnimationBeforeLinesPlay());
            actions.Add(new ParallelInterval(
                    new ParallelInterval(
                    ActionPlans.Line.StartLineAnimations(engine, lineRenderer, data,
                    animationName, config.BlinkDuration, blinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator)),
                    ActionPlans.Sounds.StartLineSound(engine, data,
                    animationName, config.BlinkDuration, blinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator)
            ));
            actions.Add(new ParallelInterval(stopWilds));
            return actions;
        }
        #endregion
    }
}
