/*
 * Drives a progress bar from the server's progressive state after each spin. The constructor gives
 * the first symbol list to the base panel and keeps every list, each with one reel offset.
 * UpdateProgressAsync works out the new fill and the bonus flag. It awaits the view's increment
 * with the icons found on the visible reels, then resets the fill after a bonus.
 */
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ReelsEngine.BaseGame;
using Slots.Common.API.Model.Machine;
using System.Collections.Generic;
using System.Threading.Tasks;
using Slots.Common.Models;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot122.Progressive
{
    internal class Slot122ProgressPanel : ProgressPanel
    {
        private readonly List<List<int>> _progressArrays;
        private readonly List<Vector2D> _reelOffsets;

        public Slot122ProgressPanel(IProgressPanelView view, List<List<int>> progressArrays, List<Vector2D> reelOffsets) : base(view, progressArrays[0])
        {
            _reelOffsets = reelOffsets;
            _progressArrays = progressArrays;
        }

        public IProgressPanelView View
        {
            get { return _view; }
        }

        public override async Task<ProgressResult> UpdateProgressAsync(SpinResult spinResult, ProgressiveState progressiveState)
        {
            var result = new ProgressResult();

            var icons = FindIcons(spinResult);

            // Example: with size 10 and progress 23 this gives 3; if Current was 8, the drop to 3
            // marks a bonus.
            var next = progressiveState.currentProgress%progressiveState.progressiveSize;

            // A drop below the last value, or the server's full mark (the size itself, 0 round it),
            // means the counter filled, so a bonus is reached; the bar is shown full before it resets.
            if (Current > next || progressiveState.currentProgress == progressiveState.progressiveSize)
            {
                result.IsBonus = true;
                Current = progressiveState.progressiveSize;
            }
            else
                Current = next;

            await _view.IncrementProgress(Current, progressiveState.progressiveSize, progressiveState.coinsPrizePool, icons);

            // True only after a bonus, where Current was set to the full size, which is above
            // next; the bar restarts from 0 for the following spin.
            if (Current > next) Current = 0;

            return result;
        }

        /// <summary>
        /// Scans every visible cell, reel by reel. A symbol found in several progress lists yields
        /// one icon per list. The row index j is shifted by that list's offset X and the reel index
        /// i by its offset Y, so offset k must line up with list k.
        /// </summary>
        private List<IconIndex> FindIcons(SpinResult spinResult)
        {
            var result = new List<IconIndex>();

            var viewReels = spinResult.viewReels;

            for (var i = 0; i < viewReels.Count; i++)
            {
                for (var j = 0; j < viewReels[i].Count; j++)
                {
                    var symbol = viewReels[i][j];

                    for (var k = 0; k < _progressArrays.Count; k++)
                    {
                        if (_progressArrays[k].Contains(symbol))
                        {
                            var offset = _reelOffsets[k];
                            result.Add(new IconIndex(j + (int) offset.X, i + (int) offset.Y, symbol, true));
                        }
                    }
                }
            }

            return result;
        }

        
    }
}
