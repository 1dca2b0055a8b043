/*
 * Builds the flying effect for expanding reels: each reel whose row count differs from the base
 * count gets a flight that starts at the reel's position and moves toward lower Y. After a fixed
 * wait, all flights are stopped. The flying component does the animating; this class computes
 * positions and order.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Slot.Slot135.ReferenceAnimathion;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;

namespace ZALVETIA.Machines.Slot.Slot.Slot146.ExpandableReel
{
    internal class ExpandebleReelAnimation : IExpandableReelAnimation
    {
        /// <summary>
        /// Instance lists that are cleared and refilled on every GetReelAnimation call.
        /// </summary>
        private readonly List<AbstractIntervalAction> _startFlyings;
        private readonly List<AbstractIntervalAction> _stopFlyings;

        private readonly ReferenceFliyngAnimationComponent _fliyngAnimationComponent;

        private readonly int _simpleLineCount;

        private readonly int _animationTime;

        private readonly int _shift;

        public ExpandebleReelAnimation(ReferenceFliyngAnimationComponent fliyngAnimationComponent,
                                      int simpleLineCount,
                                      int animationTime, int shift)
        {
            _fliyngAnimationComponent = fliyngAnimationComponent;
            _startFlyings = new List<AbstractIntervalAction>();
            _stopFlyings = new List<AbstractIntervalAction>();
            _simpleLineCount = simpleLineCount;
            _animationTime = animationTime;
            _shift = shift;
        }
        /// <summary>
        /// iconPos.X is the X step per reel and iconPos.Y is the start height. scales needs at
        /// least reelCount entries.
        /// </summary>
        public AbstractIntervalAction GetReelAnimation(int reelCount, Vector2D iconPos, Vector2D symbolSize, List<int> scales)
        {
            _startFlyings.Clear();
            _stopFlyings.Clear();
            StartAnimation(reelCount, iconPos, symbolSize, scales);
            StopAnimation(reelCount, iconPos, scales);
            return new SeriesAction(new ParallelInterval(_startFlyings), new DelayAction(_animationTime), new ParallelInterval(_stopFlyings));
        }

        /// <summary>
        /// Example: reel 2, step 150, symbol height 120, largest scale 5 and _shift 1 give a flight
        /// from (300, 0) to (300, -720).
        /// </summary>
        private void StartAnimation(int reelCount, Vector2D iconPos, Vector2D symbolSize, List<int> scales)
        {
            for (var i = 0; i < reelCount; i++)
            {
                // A local copy, so each closure captures its own reel index instead of the shared
                // loop variable.
                var reel = i;
                // Reels left at the base row count get no flight.
                if (scales[reel] != _simpleLineCount)
                {
                    _startFlyings.Add(new FuncIntervalAction(() => {
                            _fliyngAnimationComponent.StartAnimation(new Vector2D(iconPos.X * reel, iconPos.Y),
                            new Vector2D(iconPos.X * reel, iconPos.Y - (symbolSize.Y * (scales.Max() + _shift)))
                            , _animationTime);
                        })
                    );
                }
            }
        }

        /// <summary>
        /// Uses the same filter as StartAnimation, so each started flight gets one stop call at its
        /// start position.
        /// </summary>
        private void StopAnimation(int reelCount, Vector2D iconPos, List<int> scales)
        {
            for (var i = 0; i < reelCount; i++)
            {
                var reel = i;
                if (scales[reel] != _simpleLineCount)
                {
                    _stopFlyings.Add(new FuncIntervalAction(() => {
                            _fliyngAnimationComponent.StopAnimation(new Vector2D(iconPos.X * reel, iconPos.Y));
                        })
                    );
               }
            }
        }
    }
}
