/*
 * Tracks bomb progress toward a required count and shows it on a fixed list of bomb visuals, one
 * visual per tenth of progress. SetProgress redraws the bombs at once, while UpdateProgressAsync
 * animates only the bombs newly reached. Both paths store the counts first, and then derive the
 * last visible bomb index from Value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Components;
using Evtero.Content;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Utils;

namespace ZALVETIA.Common.UI.UserInterface.Contests.Panels.ColumbusStrike
{
    public class ProgressBar
    {
        private const int DelayBeforeBombsAppearing = 200;
        private const int DelayBetweenBombsAppearing = 50;

        private readonly IFramePulse _pulser;
        private readonly List<Bomb> _bombs;

        public int CurrentAmountOfBombs { get; private set; }
        public int RequiredAmountOfBombs { get; private set; }

        //Return value from 0.0 to 1.0
        public double Value
        {
            get
            {
                // Reaching or passing the target counts as full, even when the required count is
                // zero.
                if (CurrentAmountOfBombs >= RequiredAmountOfBombs)
                {
                    return 1;
                }
                if (RequiredAmountOfBombs > 0)
                {
                    // For example, 3 of 12 bombs gives 0.25.
                    return (double)CurrentAmountOfBombs / RequiredAmountOfBombs;
                }
                return 0;
            }
        }

        public ProgressBar(IFramePulse pulser, List<Bomb> bombs)
        {
            _pulser = pulser;
            _bombs = bombs;
        }

        public void SetProgress(int currentAmountOfBombs, int requiredAmountOfBombs)
        {
            SetProgressValues(currentAmountOfBombs, requiredAmountOfBombs);
            ShowCurrentBombs();
        }

        public Task UpdateProgressAsync(int currentAmountOfBombs, int requiredAmountOfBombs, CancellationToken cancellationToken)
        {
            var currentBombIndex = CalcCurrentBombIndex();
            SetProgressValues(currentAmountOfBombs, requiredAmountOfBombs);
            var newBombIndex = CalcCurrentBombIndex();
            return AppearBombsAsync(currentBombIndex, newBombIndex, cancellationToken);
        }

        private void SetProgressValues(int currentAmountOfBombs, int requiredAmountOfBombs)
        {
            CurrentAmountOfBombs = currentAmountOfBombs;
            RequiredAmountOfBombs = requiredAmountOfBombs;
        }

        private int CalcCurrentBombIndex()
        {
            // -1 means no bomb is visible, so the show loop runs zero times; this also covers a
            // null list.
            if (_bombs == null || Value <= 0)
            {
                return -1;
            }

            // Each tenth of progress maps to one bomb: 0.25 gives index 2, so bombs 0 to 2 are
            // shown; 1.0 gives 10, which is clamped to the last bomb.
            var index = (int) (Value * 10);
            index = index == 0 && CurrentAmountOfBombs > 0 ? 0 : index;

            if (index >= _bombs.Count)
                return _bombs.Count - 1;

            return index;
        }

        private void HideAllBombs()
        {
            _bombs?.ForEach(b => b?.Hide());
        }

        private void ShowCurrentBombs()
        {
            // Hiding everything first lets progress that went down drop bombs that were already
            // shown.
            HideAllBombs();
            var index = CalcCurrentBombIndex();

            for (var i = 0; i <= index; i++)
            {
                _bombs[i]?.Show();
            }
        }

        /// <summary>
        /// A lower target index means progress dropped, so the bar redraws instantly without
        /// animation. Otherwise only the bombs after the old index appear in order, with a pause
        /// before each one. For example, going from index 2 to 5 animates bombs 3, 4 and 5.
        /// </summary>
        private async Task AppearBombsAsync(int from, int to, CancellationToken cancellationToken)
        {
            if (to < from)
            {
                ShowCurrentBombs();
                return;
            }

            // This first wait happens even when the index is unchanged and no bomb appears.
            await GameTimer.Wait(DelayBeforeBombsAppearing, _pulser, cancellationToken);
            for (var i = from + 1; i <= to; i++)
            {
                _bombs[i].Appear();
                await GameTimer.Wait(DelayBetweenBombsAppearing, _pulser, cancellationToken);
            }
        }
    }
}
