/*
 * Builds the timed plan that animates wild icons on the visible reels. Each reel, wild type and
 * row is scanned for the top cell of a wild run. For each such cell, start actions and delays go
 * into one parallel block, and a stop action goes into a second block that runs after it.
 */
using System.Linq;
using System.Collections.Generic;

using Evtero;
using Evtero.Utils;
using Evtero.Actions;
using Evtero.Actions.Interval;

using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot58
{
	internal class PhoenixActionPlanBuilder : BaseActionPlanBuilder
	{		
		public PhoenixActionPlanBuilder(ReelEngine engine, ILineModel lineModel, IReelsLinesObject lineRenderer, string animationName, IList<IReelAnimationActivator> anticipatorActivator, IReelAnimationActivator wildActivator, IReelAnimationActivator featureActivator, List<IconDescr> wildIcons, IWildEnumerator wildEnumerator)
            :base(engine, lineModel, lineRenderer, animationName, anticipatorActivator, wildActivator, featureActivator, wildIcons, wildEnumerator) 
		{
		}

        public AbstractIntervalAction BuildWildAnimation(List<ReelsEngine.BaseGame.ReelNetAPI.Line> winLines, List<List<int>> viewReels, ISpinConfig config, IReelSoundModel sounds)
		{
			var linesData = new AnimationLinesData();
			var linesBatch = new AnimationLinesDataItem();
			foreach(var batch in winLines)
			{
				if(batch.LineIndex != 0)
				{
					linesBatch.LinesBatch.Add(lineModel.GetLine(batch.LineIndex - 1));
				}
			}
			linesData.Add(linesBatch);

			var startActions = new List<AbstractIntervalAction>();
			var stopActions = new List<AbstractIntervalAction>();
			var affectedReels = new List<int> ();
			for (var i = 0; i < viewReels.Count; i++) {
				foreach (var wildIcon in WildIcons) {
					for (int j = 0; j < viewReels [i].Count; j++) {
						int lineDataIndex = j;
						int wild = wildIcon.IconIndex;
						// lineIndex is the row above j, or j itself on row 0. On row 0 the
						// comparison value becomes -1, so a wild there always starts a run.
						int lineIndex = j > 0 ? j - 1 : j;
						int old = viewReels[i][lineDataIndex];
						int locationDependentIconId = lineIndex != lineDataIndex ? viewReels[i][lineIndex] : -1;
						// Get wild count
						int count = viewReels[i].Count;
						// The run counts consecutive wild cells from row j down. For a reel
						// [1,5,5] and wild 5 at j=1, it is 2.
						int wildRunLength = (from x in viewReels[i].GetRange(lineDataIndex, count - lineDataIndex).TakeWhile( p => p == wild ) select x).ToList().Count;
						// A cell starts a run only if it is wild and differs from the cell above.
						// For [5,5,1], only j=0 qualifies, so each block of wilds gets one set of
						// actions.
						if(lineDataIndex != -1 && old != locationDependentIconId && old == wildIcon.IconIndex && wildActivator != null)
						{
							// The loop variable i is copied because the lambdas below capture
							// variables, and a captured for-loop variable would hold its final
							// value when they run.
							int closureReel = i;
							int wildPosition = WildEnumerator.GetIconPosition(j, wildRunLength);
							int wildIndex = WildEnumerator.GetIconIndex(wildIcon.IconIndex, i, viewReels);

							// When the wild size equals the reel height and the icon is not long,
							// the whole column of the caller's viewReels is overwritten with the
							// wild. Later rows then match the cell above and add no further
							// actions.
							bool single = (WildEnumerator.WildSize == count);
							if(single && !wildIcon.IsLong)
							{
								// Update local variables after dynamic icon have been changed
								for(int index = 0; index < viewReels[closureReel].Count; index++)
								{
									viewReels[i][index] = wildIcon.IconIndex;
								}
							}

							affectedReels.Add (i);
							// Two starts and two delays go into the same parallel block. It
							// therefore lasts as long as the longer of the row animation and the
							// cycle animation.
							startActions.Add(new FuncIntervalAction(() => wildActivator.Start(closureReel, wildPosition, wildIndex, lineDataIndex)));
							startActions.Add(new FuncIntervalAction(() => wildActivator.Start(closureReel, wildPosition, wildIndex ,WildActivator.CycleAnimation)));
							startActions.Add(ActionPlans.Delay(wildActivator.AnimationDuration(closureReel, wildPosition, wildIndex, lineDataIndex)));
							startActions.Add(ActionPlans.Delay(wildActivator.AnimationDuration(closureReel, wildPosition, wildIndex ,WildActivator.CycleAnimation)));

							// The cycle animation is stopped only in the second block, after every
							// start block has finished.
							stopActions.Add(new FuncIntervalAction(() => wildActivator.Stop(closureReel, wildPosition, wildIndex, WildActivator.CycleAnimation)));
						}
					}
				}
			}			
			// The sequence runs all starts in parallel, then all stops in parallel.
			return new SequenceInterval(new List<AbstractIntervalAction>() {
                new ParallelInterval(startActions),
                new ParallelInterval(stopActions)
			});
		}
	}
}
