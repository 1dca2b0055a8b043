/*
 * Tracks, for each anticipation icon and each anticipation reel across all engines, whether that
 * icon appeared, and uses these marks to decide whether a reel should show anticipation. Columns
 * are laid out engine by engine, one per entry of the reel list {0, 2, 4}, so engine 1 fills
 * columns 3 to 5. InitTotalSuccessAttempts must run first to size the grid.
 * SetTottalSuccessAttempts then records each engine's stopped view, while GetSuccessAttempts and
 * IsIconAnticipate count marks in earlier columns.
 */
using Evtero.Actions.Interval;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;

namespace ZALVETIA.Machines.Slot.SlotCommon.Slot122
{
    internal class Slot122AnticipationParameter
    {
        /// <summary>
        /// Reel indices checked on every engine; their order defines each engine's columns.
        /// </summary>
        private int[] _anticipationReels = { 0, 2, 4 };
        /// <summary>
        /// Per-icon lock flags; once a flag is true it stays true, because TrySetLocked writes only
        /// while the flag is false.
        /// </summary>
        private readonly bool[] _isLocked;

        private bool[][] _totalSuccessAttempts;
        private int[][] _anticipationIcons;

        /// <summary>
        /// Serves as the total attempt count in the reachability test of IsIconAnticipate.
        /// </summary>
        private const int MaxScatterIconsCount = 6;
        private int _minIconsForWin;

        public int[] AllSuccessAttempts { get; set; }

        public readonly Dictionary<ReelEngine, IEnumerable<AbstractIntervalAction>> StopAttemptsActivators = new Dictionary<ReelEngine, IEnumerable<AbstractIntervalAction>>();

        /// <summary>
        /// The count sizes AllSuccessAttempts and the lock flags, not the attempt grid.
        /// </summary>
        public Slot122AnticipationParameter(int maxAnticipationIconsCount)
        {
            AllSuccessAttempts = new int[maxAnticipationIconsCount];
            _isLocked = new bool[maxAnticipationIconsCount];
        }

        public void InitTotalSuccessAttempts(ReadOnlyCollection<IGameConfig> gameConfigs)
        {
            var totalAttemptsCount = 0;
            var enginesCount = gameConfigs.Count;

            // Only the first config's first MinIconsForWin value is used, and the first engine's
            // icon count fixes the row count; an empty config list throws here.
            _minIconsForWin = gameConfigs[0].AnticipationConfig.MinIconsForWin[0];

            _anticipationIcons = new int[enginesCount][];

            for (var i = 0; i < gameConfigs.Count; i++)
            {
                // Columns add up per engine: two configs with three anticipation reels each give
                // six columns.
                totalAttemptsCount += gameConfigs[i].AnticipationConfig.AnticipationReels[0].Length;
                _anticipationIcons[i] = gameConfigs[i].AnticipationConfig.AnticipationIcons;
            }

            var iconsCount = _anticipationIcons[0].Length;
            _totalSuccessAttempts = new bool[iconsCount][];

            for (var i = 0; i < iconsCount; i++)
            {
                _totalSuccessAttempts[i] = new bool[totalAttemptsCount];
            }
        }

        /// <summary>
        /// Sets calculated stop attempts on the board
        /// </summary>
        public void SetTottalSuccessAttempts(int engineId, List<List<int>> viewReels, IAnticipationConfig anticipationConfig)
        {
            // Engine 1 with three anticipation reels starts at column 3; the inner loop then
            // advances one column per entry of _anticipationReels.
            var engineOffset = engineId * anticipationConfig.AnticipationReels[0].Length;

            for (var i = 0; i < _totalSuccessAttempts.Length; i++)
            {
                var attempt = engineOffset;

                for (var j = 0; j < _anticipationReels.Length; j++)
                {
                    // Marks are only ever set to true; nothing in this class clears them.
                    if (viewReels[_anticipationReels[j]].Contains(anticipationConfig.AnticipationIcons[i]))
                    {
                        _totalSuccessAttempts[i][attempt] = true;
                    }

                    attempt++;
                }
            }
        }

        /// <summary>
        /// Gets the success attempts on the current reel and all previous
        /// </summary>
        public int[] GetSuccessAttempts(int engineId, int reelId)
        {
            var successAttempts = new int[_totalSuccessAttempts.Length];
            var currentIconIndex = 0;
            var currentAttemptsCount = 0;

            // Finds the position of reelId in _anticipationReels, or of the last listed reel
            // before it: reel 3 maps to 1 and reel 1 maps to 0. A reel past every listed one, such
            // as 5, leaves the position at 0.
            for (var i = 0; i < _anticipationReels.Length; i++)
            {
                if (_anticipationReels[i] == reelId)
                {
                    currentIconIndex = i;
                    break;
                }

                if (_anticipationReels[i] > reelId)
                {
                    currentIconIndex = i - 1;
                    break;
                }
            }

            // Counts only columns strictly before the current reel's: engine 1, reel 4 gives 3 + 2
            // = 5, covering engine 0's three reels and engine 1's reels 0 and 2.
            currentAttemptsCount = _anticipationReels.Length * engineId + currentIconIndex;

            for (var i = 0; i < _totalSuccessAttempts.Length; i++)
            {
                var successCount = 0;

                for (var j = 0; j < currentAttemptsCount; j++)
                {
                    if (_totalSuccessAttempts[i][j])
                    {
                        successCount++;
                    }
                }

                successAttempts[i] = successCount;
            }

            return successAttempts;
        }

        public bool IsIconAnticipate(List<int> iconsOnReel, int reel, int engineId)
        {
            //condition if current reel has no anticipation reel
            if (Array.IndexOf(_anticipationReels, reel) == -1)
            {
                return false;
            }

            var isAnticipationIconPresent = false;
            // The break leaves only the inner loop, so scanning continues after a match without
            // changing the result.
            for (var i = 0; i < _anticipationIcons.Length; i++)
            {
                for (var j = 0; j < _anticipationIcons[i].Length; j++)
                {
                    if (iconsOnReel.Contains(_anticipationIcons[i][j]))
                    {
                        isAnticipationIconPresent = true;
                        break;
                    }
                }
            }

            //condition if there is no anticipation icon in current reel
            if (!isAnticipationIconPresent)
            {
                return false;
            }

            // One-based attempt number: engine 1, reel 2 gives 3 + 1 + 1 = 5.
            var attemptsCount = 3 * engineId + Array.IndexOf(_anticipationReels, reel) + 1;

            //condition if anticipation can exist on current reel
            if (attemptsCount <= MaxScatterIconsCount - _minIconsForWin + 1)
            {
                // With _minIconsForWin at 3, attempts 1 to 4 always pass, since 6 - 3 + 1 = 4.
                return true;
            }

            var isPreviousAttemptsSufficient = false;

            for (var i = 0; i < _totalSuccessAttempts.Length; i++)
            {
                var successCount = 0;

                // Only the earlier columns are counted, attemptsCount - 1 of them.
                for (var j = 0; j < attemptsCount - 1; j++)
                {
                    if (_totalSuccessAttempts[i][j])
                    {
                        successCount++;
                    }
                }

                // 6 - attemptsCount is the number of attempts after this one. With min 3 at
                // attempt 5 the test becomes successCount + 1 >= 2, so one earlier mark for any
                // single icon is enough.
                if (successCount + MaxScatterIconsCount - attemptsCount >= _minIconsForWin - 1)
                {
                    isPreviousAttemptsSufficient = true;
                    break;
                }
            }

            //condition if previous uncompleted attemps is lucky
            return isPreviousAttemptsSufficient;
        }

        /// <summary>
        /// An index outside the constructor's count throws IndexOutOfRangeException.
        /// </summary>
        public bool IsLocked(int index)
        {
            return _isLocked[index];
        }

        public void TrySetLocked(int index, bool enable)
        {
            if (!_isLocked[index])
            {
                _isLocked[index] = enable;
            }
        }
    }
}
