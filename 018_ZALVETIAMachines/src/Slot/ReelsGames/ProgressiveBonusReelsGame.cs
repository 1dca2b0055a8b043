/*
 * Marks a spin response as a bonus when a supplied checker accepts its progressive states, but
 * only while a request is in flight. Entering MakeRequest sets a flag and leaving NextProcess
 * clears it, so a NextProcess entry with no request since the last exit leaves IsBonus untouched.
 */
using System;
using System.Collections.Generic;
using ReelsEngine.BaseGame.Config;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Slot.ReelsGames
{
    public class ProgressiveBonusReelsGame : ProgressiveReelsGame
    {
        private bool _isBonusCheckEnabled = false;

        protected Func<List<ProgressiveState>, bool> IsProgressiveGameReceived;

        public ProgressiveBonusReelsGame(IGameConfig gameConfig, int progressiveGameId, int maxReSpinsQuantity, Func<List<ProgressiveState>, bool> progressiveChecker) : base(gameConfig, progressiveGameId, maxReSpinsQuantity)
        {
            IsProgressiveGameReceived = progressiveChecker;
        }

        protected override void CreateGameLogic()
        {
            GameLogic.NextProcess.Entered += () =>
            {
                // The as cast yields null when ProgressiveStates is not a List, and the checker
                // then receives null.
                if (_isBonusCheckEnabled && IsProgressiveGameReceived(currentResponse.ProgressiveStates as List<ProgressiveState>))
                    currentResponse.IsBonus = true;
            };

            GameLogic.MakeRequest.Entered += () => _isBonusCheckEnabled = true;
            GameLogic.NextProcess.Exited += () => _isBonusCheckEnabled = false;

            base.CreateGameLogic();
        }
    }
}
