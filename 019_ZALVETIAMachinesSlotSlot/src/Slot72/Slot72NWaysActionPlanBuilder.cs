using System;
using System.Linq;
using System.Collections.Generic;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using Slots.Common.API.Model;
using static ReelsEngine.BaseGame.ActionPlans;
using LinePlans = ReelsEngine.BaseGame.ActionPlans.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot72
{
    internal class Slot72NWaysActionPlanBuilder : SlotCommon.Slot49.NWaysActionPlanBuilder
    {
        public Slot72NWaysActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator, List<int> miniGameIndexes) 
            : base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator, miniGameIndexes)
        {
        }

        /// <summary>
        /// Runs in sequence, so the spin-start sound fades only after the anticipated reels have
        /// stopped.
        /// </summary>
        public override AbstractIntervalAction BuildStopAnticipatedSpinPlan(List<List<int>> viewReels, IAnticipationConfig config, ISpinConfig spinConfig, IReelSoundModel sounds)
        {
            return new SequenceInterval(new List<AbstractIntervalAction>
            {
                ActionPlans.Spin.AnticipationSpinStop(engine, viewReels, config, spinConfig, anticipatorActivator, sounds),
                Sounds.FadeStop(sounds.GetStartSpinSound()),
            });
        }

        public override AbstractIntervalAction BuildScatterLineAnimation(List<ReelsEngine.BaseGame.ReelNetAPI.Line> winLines, List<List<int>> viewReels, ISpinConfig config, IAnticipationConfig anticipatorConfig, IReelSoundModel sounds)
        {
            // Item 0 collects the wild reels and icons found below; a second item built later
            // carries the scatter line.
            var lineData = new AnimationLinesData();
            var lineInfoItem = new AnimationLinesDataItem();
            lineData.Add(lineInfoItem);

            List<int> indexes = null;
            // Only the first win line with index 0 supplies the positions drawn as the scatter
            // line; if no line has that index, indexes stays null and no line is drawn.
            foreach (var line in winLines)
            {
                if (line.LineIndex == 0)
                {
                    indexes = line.IconsIndexes;
                    break;
                }
            }

            var actions = new List<AbstractIntervalAction>();
            var finishActions = new List<AbstractIntervalAction>();

            for (int reel = 0; reel < viewReels.Count; reel++)
            {
                foreach (var oneWildIcon in WildIcons)
                {
                    for (int line = 0; line < viewReels[reel].Count; line++)
                    {
                        int startLine = line;
                        int wild = oneWildIcon.IconIndex;
                        // A row starts a wild run only when it differs from the row above; row 0
                        // has no row above, so its previous value is -1. Example: for reel
                        // [3,9,9,9] with wild 9, a run starts at row 1 only, and rows 2 and 3 are
                        // skipped because they equal the row above.
                        int startLinePrev = line > 0 ? line - 1 : line;
                        int wildIconIndex = viewReels[reel][startLine];
                        int wildIconIndexPrev = startLine != startLinePrev ? viewReels[reel][startLinePrev] : -1;
                        int count = viewReels[reel].Count;
                        // Counts the unbroken wild icons from this row downward; in the example
                        // above, row 1 gives [9,9,9], so the run length is 3.
                        var correctWildReels = viewReels[reel].GetRange(startLine, count - startLine).TakeWhile(p => p == wild).ToList();
                        List<int> wildReels = Enumerable.Range(startLine, count - startLine).ToList();
                        int reelsWildCount = correctWildReels.Count();
                        if (startLine != -1 && ContainsReel(winLines, viewReels, reel, wildReels) && wildIconIndex != wildIconIndexPrev && wildIconIndex == oneWildIcon.IconIndex && wildActivator != null)
                        {
                            int closureReel = reel;
                            int wildPosition = WildEnumerator.GetIconPosition(line, reelsWildCount);
                            int wildIndex = WildEnumerator.GetIconIndex(oneWildIcon.IconIndex, reel, viewReels);
                            // When the wild size equals the reel height and the wild is not long,
                            // the whole reel is overwritten with the wild index, so the line
                            // animations get a fully wild reel in viewReels.
                            if (WildEnumerator.WildSize == count && !oneWildIcon.IsLong)
                            {
                                for (int index = 0; index < viewReels[closureReel].Count; index++)
                                {
                                    viewReels[reel][index] = oneWildIcon.IconIndex;
                                }
                            }

                            lineData[0].Wilds.Add(reel);

                            // Each wild run plays its animation, waits for its duration, then
                            // starts the extra wild animation; all runs play in parallel.
                            actions.Add(new SequenceInterval(new List<AbstractIntervalAction>
                            {
                                new FuncIntervalAction(() => wildActivator.Start(closureReel, wildPosition, wildIndex, startLine), true),
                                Delay(wildActivator.AnimationDuration(closureReel, wildPosition, wildIndex, startLine)),
                                new FuncIntervalAction(() => StartAdditionalWildAnimation(viewReels), true),
                            }));

                            // Stops are held back and run only after the line animations finish.
                            finishActions.Add(new FuncIntervalAction(() => wildActivator.Stop(closureReel, wildPosition, wildIndex, startLine), true));

                            lineInfoItem.IconsBatch.Add(new IconIndex(reel, line, wild, true));
                        }
                    }
                }
            }
            lineInfoItem = new AnimationLinesDataItem();
            if (indexes != null)
            {
                foreach (var index in indexes)
                {
                    lineInfoItem.LinesBatch.Add(new ColoringLine(Color.Yellow, lineModel.GetSymbolBoundLine(index).Line));
                    // Positions are counted row by row: with reelCount 5, index 7 maps to reel 2,
                    // row 1.
                    var x = index % reelCount;
                    var y = index / reelCount;
                    var icon = viewReels[x][y];
                    lineInfoItem.IconsBatch.Add(new IconIndex(x, y, icon, true));
                }
            }
            lineData.Add(lineInfoItem);

            // Order: stop the spin-start sound, play the wild animations, play the line animations
            // with their sound, then stop the wilds.
            var s = new List<AbstractIntervalAction>();
            s.Add(Sounds.Stop(sounds.GetStartSpinSound()));
            s.Add(new ParallelInterval(actions));

            s.Add(new ParallelInterval(
                 LinePlans.StartLineAnimations(engine, lineRenderer, lineData, animationName, config.BlinkDuration, config.BlinkIterations, WildIcons, WildEnumerator, viewReels, wildActivator),
                Sounds.StartLineSound(engine, lineData, animationName, config.BlinkDuration, config.BlinkIterations, sounds, WildIcons, WildEnumerator, viewReels, wildActivator)
                ));

            s.Add(new ParallelInterval(finishActions));

            return new SequenceInterval(s);
        }
    }
}
