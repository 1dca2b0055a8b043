/*
 * Drives the on-screen domino path: a chain of path scenes, each with a fixed number of domino
 * slots that fill one domino at a time as progress grows. InitPanel restores the view from a total
 * progress count and the earned domino ids. It derives the current path and how many of its slots
 * are filled, then flips dominos so neighbouring halves match. During play, IncrementActiveDominos
 * places the next domino. The two interval actions pause and then advance once the current path is
 * full, going back to the first path after the last one. PathIndex, ActiveDominos and
 * NextDominoState are public fields kept up to date by these methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot164.DominoFeature
{
    internal class DominoPanel
    {
        private const string PanelStatePattern = "path_{0}";
        private const string DominoPathItemPattern = "domino_{0}";
        private const string NextDominoStatePattern = "next_{0}";

        private readonly SceneObject _dominoPanel;
        private readonly SceneObject _nextDominoItem;
        /// <summary>
        /// Slot count of each path, in order; progress totals run through these counts and
        /// PathIndex indexes them.
        /// </summary>
        private readonly List<int> _pathItemsCount;
        /// <summary>
        /// Top and bottom values for each domino id; restored icons are indices into this list, and
        /// a top of 0 makes InitPanel show both halves with a copied value.
        /// </summary>
        private readonly List<Tuple<int, int>> _dominosIds;

        private string _currentPathId;

        public int PathIndex;
        public int ActiveDominos;
        public int NextDominoState;

        /// <summary>
        /// One angle per slot for each of the five paths, with 10, 15, 20, 25 and 30 entries;
        /// GetTargetAngle indexes it by PathIndex and slot, so both must stay inside these lengths.
        /// </summary>
        private readonly List<List<int>> PathsAngles = new List<List<int>>()
        {
            new List<int>() { 90, 90, 0, -90, 0, 90, 0, -90, 0, 90 },

            new List<int>()
                { 90, 0, 0, 0, 0, 90, 180, 180, 180, 180, 90, 0, 0, 0, 90 },

            new List<int>()
            {
                90, 90, 90, 0, -90, -90, -90, 0, 90, 90,
                90, 90, 0, -90, -90, -90, 0, 90, 90, 90,
            },

            new List<int>()
            {
                90, 0, 0, 0, 0, 90, 90, 90, 90, 180, 180, 180, 180,
                180, -90, -90, 0, 0, 0, 0, 90, 90, 180, 180, -90,
            },

            new List<int>()
            {
                90, 90, 90, 90, 0, -90, 0, -90, 0, -90, 0, 0, 90,
                180, 90, 180, 90, 90, 0, 0, -90, 0, -90, 0, -90, 0,
                90, 90, 90, 90
            }
        };

        private bool _isPanelEnable = true;

        public DominoPanel(SceneObject panel, Slot164SharedDataStorage sharedDataStorage)
        {
            _dominoPanel = panel;
            _nextDominoItem = _dominoPanel.FindById<SceneObject>("next_domino");
            _pathItemsCount = sharedDataStorage.PathsItemsCount;
            _dominosIds = sharedDataStorage.DominoIds;
        }

        /// <summary>
        /// restoredIcons must hold at least ActiveDominos entries for the derived path, because
        /// both it and the invert list are indexed by slot.
        /// </summary>
        public void InitPanel(List<int> restoredIcons, int currentProgress)
        {
            PathIndex = GetPathIndex(currentProgress);
            var needInvert = GetNeedInvertList(restoredIcons);
            _currentPathId = string.Format(PanelStatePattern, PathIndex);
            _dominoPanel.FindById<SceneObject>("domino_paths").PostStateMachineEvent(_currentPathId);
            var pathItem = _dominoPanel.FindById<SceneObject>(_currentPathId);
            var nextDomino = 0;
            for (var i = 0; i < _pathItemsCount[PathIndex]; i++)
            {
                var dominoItem = pathItem.FindById<SceneObject>(string.Format(DominoPathItemPattern, i));
                if (dominoItem == null)
                    continue;

                var isActual = i < ActiveDominos;
                var state = isActual ? "show" : "hide";

                if (isActual)
                {
                    var relativeId = restoredIcons[i];
                    var top = _dominosIds[relativeId].Item1;
                    var bottom = _dominosIds[relativeId].Item2;

                    // A zero top takes the previously shown top for both halves, or 1 for the
                    // first domino, e.g. after a shown top of 4 this domino shows 4 and 4.
                    if (top == 0)
                    {
                        if (nextDomino == 0)
                            nextDomino = 1;
                        top = bottom = nextDomino;
                    }

                    // Swapping makes this domino's shown bottom equal the previous domino's shown
                    // top.
                    if (needInvert[i])
                    {
                        var temp = top;
                        top = bottom;
                        bottom = temp;
                    }

                    nextDomino = top;
                    dominoItem.FindById<SceneObject>("domino_slice_up").PostStateMachineEvent(top.ToString());
                    dominoItem.FindById<SceneObject>("domino_slice_down").PostStateMachineEvent(bottom.ToString());
                }

                dominoItem.PostStateMachineEvent(state);
            }

            // With no restored icons the next-domino indicator is left as it was.
            if (restoredIcons.Count > 0)
                SetNextDominoState(nextDomino);
        }

        /// <summary>
        /// For each domino, a bottom equal to the running match value keeps its order and passes
        /// its top on; otherwise the domino is flipped and passes its bottom on. The last id in
        /// _dominosIds is never flipped and leaves the match value unchanged. E.g.
        /// (3,5),(2,3),(2,4) give false, false, true: 3 matches, then 2 is carried and (2,4) flips.
        /// </summary>
        private List<bool> GetNeedInvertList(List<int> restoredIcons)
        {
            var result = new List<bool>();

            if (!restoredIcons.Any())
                return result;

            result.Add(false);

            var lastBottom = _dominosIds[restoredIcons.First()].Item1;

            // A first domino with top 0 counts as 1, the same substitution InitPanel makes.
            if (lastBottom == 0)
                lastBottom = 1;

            for (int i = 1; i < restoredIcons.Count; i++)
            {
                var current = restoredIcons[i];

                if (current == _dominosIds.Count - 1)
                {
                    result.Add(false);
                    continue;
                }

                if (_dominosIds[current].Item2 == lastBottom)
                {
                    result.Add(false);
                    lastBottom = _dominosIds[current].Item1;
                    continue;
                }

                result.Add(true);
                lastBottom = _dominosIds[current].Item2;
            }

            return result;
        }

        /// <summary>
        /// Walks the running slot totals to find the first path whose total exceeds the progress,
        /// and sets ActiveDominos to the progress minus the slots of earlier paths. E.g. with
        /// counts 10, 15 and 20, progress 12 gives path 1 with 2 active. Progress of 45 or more
        /// matches no path, so path 0 is returned with progress minus 45 active.
        /// </summary>
        private int GetPathIndex(int currentProgress)
        {
            var localIndex = 0;
            var pathIndex = 0;
            var amountBeforeCurrentPath = 0;

            for (var i = 0; i < _pathItemsCount.Count; i++)
            {
                localIndex += _pathItemsCount[i];

                if (currentProgress >= localIndex)
                    amountBeforeCurrentPath += _pathItemsCount[i];
                else
                {
                    pathIndex = i;
                    break;
                }
            }

            ActiveDominos = currentProgress - amountBeforeCurrentPath;
            return pathIndex;
        }

        public SceneObject GetTargetItem(int index) => _dominoPanel.FindById<SceneObject>(_currentPathId)
            .FindById<SceneObject>(string.Format(DominoPathItemPattern, index));

        public int GetTargetAngle(int index) => PathsAngles[PathIndex][index];

        public void SetNextDominoState(int stateId)
        {
            NextDominoState = stateId;
            _nextDominoItem.PostStateMachineEvent(string.Format(NextDominoStatePattern, stateId));
        }

        /// <summary>
        /// A half of -1 or 0 on either side makes both halves 1.
        /// </summary>
        public void IncrementActiveDominos(int top, int bottom, bool isNeedInvert)
        {
            if (top == -1 || bottom == -1 || top == 0 || bottom == 0)
            {
                top = bottom = 1;
            }

            var targetDomino =
                _dominoPanel.FindById<SceneObject>(_currentPathId).FindById<SceneObject>(string
                    .Format(DominoPathItemPattern, ActiveDominos));

            // The count goes up before the null check, so a missing slot object is still counted.
            ActiveDominos++;

            if (targetDomino == null)
                return;

            if (isNeedInvert)
            {
                var temp = bottom;
                bottom = top;
                top = temp;
            }

            targetDomino.PostStateMachineEvent("show");
            targetDomino.FindById<SceneObject>("domino_slice_up").PostStateMachineEvent(top.ToString());
            targetDomino.FindById<SceneObject>("domino_slice_down").PostStateMachineEvent(bottom.ToString());
            // The next-domino indicator shows the placed domino's displayed top.
            SetNextDominoState(top);
        }

        /// <summary>
        /// Waits 500 on the frame pulse only when the current path is full; otherwise it finishes
        /// at once.
        /// </summary>
        public AbstractIntervalAction GetIncrementPanelDelayAction() => new FuncIntervalAction(async () =>
        {
            if (ActiveDominos < _pathItemsCount[PathIndex])
                return;

            await GameTimer.Wait(500, _nextDominoItem.Game.FramePulse,
                CancellationToken.None);
        });

        /// <summary>
        /// Acts only when the current path is full. It clears the indicator and the count and moves
        /// to the next path, then hides that path's slots after the path switch finishes. Past the
        /// last path it resets to path 0.
        /// </summary>
        public AbstractIntervalAction IncrementPanelState() => new FuncIntervalAction(async () =>
        {
            if (ActiveDominos < _pathItemsCount[PathIndex])
                return;

            SetNextDominoState(0);
            ActiveDominos = 0;
            PathIndex++;

            if (PathIndex >= _pathItemsCount.Count)
            {
                ResetPanel();
                return;
            }

            _currentPathId = string.Format(PanelStatePattern, PathIndex);
            await _dominoPanel.FindById<SceneObject>("domino_paths")
                .PostStateMachineEventAsync(_currentPathId);
            var pathItem = _dominoPanel.FindById<SceneObject>(_currentPathId);

            for (var i = 0; i < _pathItemsCount[PathIndex]; i++)
            {
                var dominoItem = pathItem.FindById<SceneObject>(string.Format(DominoPathItemPattern, i));
                dominoItem?.PostStateMachineEvent("hide");
            }
        });

        /// <summary>
        /// Returns the panel to path 0 with no active dominos and every slot of that path hidden.
        /// </summary>
        public void ResetPanel()
        {
            SetNextDominoState(0);
            ActiveDominos = 0;
            PathIndex = 0;
            _currentPathId = string.Format(PanelStatePattern, 0);
            _dominoPanel.FindById<SceneObject>("domino_paths").PostStateMachineEvent(_currentPathId);
            var pathItem = _dominoPanel.FindById<SceneObject>(_currentPathId);

            for (var i = 0; i < _pathItemsCount[0]; i++)
            {
                var dominoItem = pathItem.FindById<SceneObject>(string.Format(DominoPathItemPattern, i));
                dominoItem.PostStateMachineEvent("hide");
            }
        }

        /// <summary>
        /// Posts a state only when the flag changes; the flag starts true, so a first call with
        /// true posts nothing.
        /// </summary>
        public void EnablePanel(bool enable)
        {
            if (_isPanelEnable == enable)
                return;

            _isPanelEnable = enable;
            _dominoPanel.PostStateMachineEvent(enable ? "show_0" : "disable_0");
        }
    }
}
