using System;
using System.Linq;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Managers;

namespace ZALVETIA.Machines.Shared.Slot.Components.PuzzleFeature
{
    /// <summary>
    /// The bets at which a puzzle machine's collectibles are gathered (machines 152 and 185): the start response's
    /// feature message names the bet ids of its three levels (min, more and max collectible), and the manager tells
    /// the next level's bet above the bet chosen.
    /// </summary>
    public class PuzzleFeatureActivationManager
    {
        protected readonly GameFeatureManager _gameFeatureManager;
        protected readonly ActivationBets _activationBets;

        public PuzzleFeatureActivationManager(GameFeatureManager gameFeatureManager, SpinResponse startGameSpinResult)
        {
            _gameFeatureManager = gameFeatureManager;
            var ids = startGameSpinResult?.Features?.FirstOrDefault()?.Values?.Select(Convert.ToInt32).ToList();
            _activationBets = new ActivationBets
            {
                MinCollectibleBetId = ids?.ElementAtOrDefault(0) ?? 0,
                MoreCollectibleBetId = ids?.ElementAtOrDefault(1) ?? 0,
                MaxCollectibleBetId = ids?.ElementAtOrDefault(2) ?? 0
            };
        }

        /// <summary>The bet id of the lowest level the chosen bet has not reached; -1 where it reaches them all.</summary>
        protected virtual int GetNextCollectibleLevelBetId()
        {
            var levels = new[]
            {
                _activationBets.MinCollectibleBetId, _activationBets.MoreCollectibleBetId,
                _activationBets.MaxCollectibleBetId
            };
            foreach (var betId in levels)
            {
                if (_gameFeatureManager.FeatureValue < _gameFeatureManager.GetBetValue(betId))
                {
                    return betId;
                }
            }

            return -1;
        }

        /// <summary>The bet ids of the collectible levels.</summary>
        public class ActivationBets
        {
            public int MinCollectibleBetId { get; set; }
            public int MoreCollectibleBetId { get; set; }
            public int MaxCollectibleBetId { get; set; }
        }
    }
}
