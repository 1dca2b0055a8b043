using System.Collections.Generic;
using Slots.Common.API.Model.Machine;
using Slots.Common.Plugin;
using ZALVETIA.Machines.Managers;
using ReStartGameResponse = ReelsEngine.BaseGame.ReelNetAPI.StartGameResponse;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// Holds the slot's server answers: the start response as the server sent it and as the reels engine
    /// reads it, and the last spin result, with what the components ask of them.
    /// </summary>
    public class ResponseWrapper
    {
        private readonly PluginFeatures _pluginFeatures;

        public ResponseWrapper(PluginFeatures pluginFeatures)
        {
            _pluginFeatures = pluginFeatures;
        }

        /// <summary>The start response as the server sent it; null until the game has started.</summary>
        public StartGameResponse GameResponse { get; private set; }

        /// <summary>The start response converted for the reels engine.</summary>
        public ReStartGameResponse REStartGameResponse { get; private set; }

        /// <summary>The last spin result (at start, the one the start response restores).</summary>
        public SpinResult SpinResult { get; set; }

        /// <summary>The last spin's whole answer: its result with the rewards and rate status it brings.</summary>
        public SpinGameResponse SpinGameResponse { get; set; }

        /// <summary>Set when a spin result changed the bets the player may choose, so they are sent again after the spin.</summary>
        public bool IsNeedUpdateBets { get; set; }

        public bool AutoSpinEnabled => _pluginFeatures != null && _pluginFeatures.IsAutoSpinEnabled;

        public SpinsState CurrentSpinsState
        {
            get
            {
                var result = SpinResult;
                if (result == null)
                {
                    return SpinsState.Regular;
                }
                if (result.reSpinCount > 0)
                {
                    return SpinsState.ReSpins;
                }
                if (result.bonus)
                {
                    return SpinsState.Bonus;
                }
                return result.freeSpins > 0 ? SpinsState.FreeSpins : SpinsState.Regular;
            }
        }

        public void ParseResponse(StartGameResponse response, GameFeatureManager featureManager)
        {
            GameResponse = response;
            SpinResult = response.lastSpinResult;
            IsNeedUpdateBets = false;
        }

        public void SetREStartGameResponse(ReStartGameResponse response)
        {
            REStartGameResponse = response;
        }

        public SpinResult GetSpinResult()
        {
            return SpinResult;
        }

        public List<List<int>> GetViewReels()
        {
            return SpinResult?.viewReels;
        }

        public int GetRespinCount()
        {
            return SpinResult?.reSpinCount ?? 0;
        }
    }
}
