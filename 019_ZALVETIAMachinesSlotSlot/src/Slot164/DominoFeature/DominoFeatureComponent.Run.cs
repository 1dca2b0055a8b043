/*
 * Runs the domino feature after each base-game spin and holds the spin's runner awaiter until the
 * whole sequence ends. It updates progress from the response, places the dominoes of the domino
 * feature on free reel cells and plays their flight to the panel. When the flight calls for it, a
 * congratulation popup follows, then a path-completed message that listeners may hold open, an
 * optional prize popup with a Win message, and a panel increment, in that order. Popup-opened and
 * popup-closed messages bracket the whole sequence whenever dominoes are shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Shared.Slot.Components.PopupsComponents.InnerJackpot;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using Newtonsoft.Json.Linq;
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.Slot.Components.PopupsComponents;
using static ZALVETIA.Machines.Slot.Events.SlotEvents;

namespace ZALVETIA.Machines.Slot.Slot.Slot164.DominoFeature
{
    internal partial class DominoFeatureComponent
    {
        /// <summary>
        /// Cells holding this symbol id are skipped when choosing where dominoes appear.
        /// </summary>
        private const int DominoSymbolId = 1;

        public async void Run(Awaiter<bool> awaiter)
        {
            // A spin whose current or previous response has free spins skips the feature without
            // touching the awaiter.
            if (GameStateMachine.Stop.CurrentResponse.CurrentFreeSpins != 0 ||
                GameStateMachine.Stop.PreviousResponse.CurrentFreeSpins != 0)
            {
                return;
            }

            var spinResult = GameStateMachine.Stop.CurrentResponse;
            // Must come before GenerateStartPositions: it sets the new progress, or tears the
            // panel down when the progressive is inactive.
            ParseProgressiveStates(spinResult);
            // The extra reference keeps the runner waiting across every await below until the
            // Release at the end.
            awaiter.AddRef();

            List<Tuple<Vector2D, int, bool>> startPositions = GenerateStartPositions();
            if (startPositions.Any())
            {
                MachineEnvironment.EventAggregator.SendMessage<PopupIsOpened>();
                bool needShowPopup = false;
                // A ref argument cannot be captured by the action, so needShowPopup is final once
                // GetFlyingAction returns, before the flight starts.
                await _actionLauncher.StartActionAsync(_flyingProvider.GetFlyingAction(startPositions, ref needShowPopup));
                if (needShowPopup)
                {
                    await ShowCongratPopup();
                    var results = new Awaiter<bool>();
                    results.AddRef();
                    MachineEnvironment.EventAggregator.SendMessage(new DominoPathCompletedEvent(results));
                    // Its own reference let go once sent; it waits until the listeners release theirs.
                    results.Release();
                    await results;
                    // By now _currentProgress equals the new progress; at a multiple of 100 no
                    // prize popup or Win is sent, so 100 skips it and 37 shows it.
                    if (_currentProgress % 100 != 0)
                    {
                        long winAmount = GetWinAmount();
                        await ShowPrizePopup(winAmount);
                        MachineEnvironment.EventAggregator.SendMessage(new Win(winAmount, 0d));
                    }

                    // The panel increment runs whether or not a prize was paid.
                    await _actionLauncher.StartActionAsync(_flyingProvider.GetPanelIncrementAction());
                }

                MachineEnvironment.EventAggregator.SendMessage<PopupIsClosed>();
            }

            awaiter.Release();
        }

        private long GetWinAmount()
        {
            // Progress points without a multiplier checkpoint pay nothing.
            if (!_progressiveMultipliers.ContainsKey(_newProgress))
            {
                return 0;
            }

            var progressive = GetProgressiveState(GameStateMachine.Stop.CurrentResponse);
            // The average bet comes from the first checkpoint of the current response's
            // progressive state.
            double avgBet = progressive.checkpoints.First().averageBet;
            int multiplier = _progressiveMultipliers[_newProgress];

            // Multiplying before casting to long keeps the average bet's fraction; for example,
            // 2.7 times 10 gives 27.
            return (long)(avgBet * multiplier);
        }

        private DominoFeatureItem GetFeatureItem()
        {
            // Only the first feature with the DOMINO_FEATURE trigger is used.
            FeatureMessage feature = SpinResult.features
                .FirstOrDefault(x => x.TriggerType == "DOMINO_FEATURE");

            if (feature == null)
            {
                return null;
            }

            // (Read from the answer's JSON object.)
            return JToken.FromObject(feature.Values.First()).ToObject<DominoFeatureItem>();
        }

        private List<Tuple<Vector2D, int, bool>> GenerateStartPositions()
        {
            List<Tuple<Vector2D, int, bool>> result = new List<Tuple<Vector2D, int, bool>>();

            DominoFeatureItem dominoFeature = GetFeatureItem();
            if (dominoFeature == null)
            {
                return result;
            }

            // Flying count: the progress gained, so 3 to 5 gives 2; or, once the old progress has
            // reached the progressive size, the whole new progress, with the old value reset to
            // it; otherwise none.
            int generateCount = 0;
            if (_newProgress > _currentProgress)
            {
                generateCount = _newProgress - _currentProgress;
            }
            else if (_currentProgress >= _progressiveSize)
            {
                generateCount = _currentProgress = _newProgress;
            }
            else if (_newProgress >= _progressiveSize)
            {
                generateCount = _progressiveSize - _newProgress;
            }

            // When the count is negative or longer than the path, nothing is placed and the
            // progress stays unchanged.
            if (generateCount < 0 || dominoFeature.dominoPath.Count - generateCount < 0)
            {
                return result;
            }

            // The flying dominoes are the last entries of the path: a path of 4, 7, 2, 9 with a
            // count of 2 gives 2 and 9.
            var flyingDominoes = dominoFeature.dominoPath.GetRange(dominoFeature.dominoPath.Count - generateCount, generateCount);

            _currentProgress = _newProgress;

            Vector2D symbolSize = _multiEnvironment.MultiReelsConfigs[_featureEngineId].SymbolSize;
            List<Tuple<int, int>> possiblePositions = GetPossibleDominoPositions();
            // This is the feature item's own list, so the removals below edit it in place, and
            // Remove drops only the first equal value.
            List<int> unFlyingDominos = dominoFeature.generatedValues;

            for (int i = 0; i < flyingDominoes.Count; i++)
            {
                // Cells are drawn at random without replacement, so each domino gets its own free
                // cell and enough free cells are needed.
                Tuple<int, int> position = possiblePositions[_random.Next(0, possiblePositions.Count)];
                possiblePositions.Remove(position);
                int value = flyingDominoes[i];
                unFlyingDominos.Remove(value);
                // Each cell becomes the center of its symbol: offset plus size times index plus
                // half a size, so offset 100, width 200 and column 2 give 600. The flag is true
                // for flying dominoes.
                result.Add(new Tuple<Vector2D, int, bool>(new Vector2D(_slotOffset.X + symbolSize.X * position.Item1 + symbolSize.X / 2,
                            _slotOffset.Y + symbolSize.Y * position.Item2 + symbolSize.Y / 2), value, true));
            }

            // The remaining generated values are placed as well, flagged false, so they appear
            // without flying.
            for (int i = 0; i < unFlyingDominos.Count; i++)
            {
                Tuple<int, int> position = possiblePositions[_random.Next(0, possiblePositions.Count)];
                possiblePositions.Remove(position);
                int value = unFlyingDominos[i];
                result.Add(new Tuple<Vector2D, int, bool>(new Vector2D(_slotOffset.X + symbolSize.X * position.Item1 + symbolSize.X / 2,
                    _slotOffset.Y + symbolSize.Y * position.Item2 + symbolSize.Y / 2), value, false));
            }

            return result;
        }

        private List<Tuple<int, int>> GetPossibleDominoPositions()
        {
            List<Tuple<int, int>> result = new List<Tuple<int, int>>();
            // Cells come from the first sub-view grid; the outer index becomes the horizontal
            // coordinate and the inner index the vertical one.
            var lines = _multiEnvironment.MultiResponseHolder.SubViewReels.First();
            for (int x = 0; x < lines.Count; x++)
            {
                for (int y = 0; y < lines[x].Count; y++)
                {
                    if (lines[x][y] != DominoSymbolId)
                    {
                        result.Add(new Tuple<int, int>(x, y));
                    }
                }
            }

            return result;
        }

        private async Task ShowCongratPopup()
        {
            // The using block disposes the popup once it closes or is cancelled; cancellation is
            // swallowed so Run continues.
            using (var popup = new DominoCongratPopup(MachineEnvironment, GameEnvironment.Game, MachineEnvironment.ResourceFactory))
            {
                popup.Init();
                try
                {
                    var showEvent = new ShowNormalEvent(popup.SceneObject, popup.ShowCompletionSource, true);
                    MachineEnvironment.EventAggregator.SendMessage(showEvent);
                    await popup.ShowCompletionSource.Task;
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private async Task ShowPrizePopup(long winAmount)
        {
            // The prize popup is shown through the popup controller and disposed afterwards;
            // cancellation does not stop Run.
            using (InnerJackpotPopupWithSkip popup = new InnerJackpotPopupWithSkip(MachineEnvironment, "slot/popups/doubloon_jackpot/scene.object"))
            {
                try
                {
                    popup.Init(winAmount);
                    await _slotPopupController.ShowAsync(popup);
                }
                catch (OperationCanceledException)
                {
                }
            }
        }

        private void SetDominoPanelState(bool enabled)
        {
            // The shared flag mirrors the panel; ParseProgressiveStates rebuilds progress whenever
            // it is false.
            _panel.EnablePanel(enabled);
            _sharedDataStorage.IsDominoFeatureEnabled = enabled;
        }
    }
}
