/*
 * Issues a respin request and works out which reel cells changed between two results. Initialize
 * must run before DoRespinRequest, because it stores the feature manager and builds the
 * SpinFacade. The request then goes through that facade with the game sub-type and the shared
 * cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using Slots.Common.API.Model.Machine;
using Slots.Common.Machines;
using Slots.Common.Plugin;
using Slots.Common.Plugin.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot83
{
    internal class MagicShowRespinRequestor
    {
        private readonly PluginFeatures _pluginFeatures;
        private readonly IRequestFacade _requestFacade;
        private readonly IGameService _gameService;
        private readonly GameInfo _gameInfo;
        private readonly ResponseConverter _responseConverter;
        private readonly CancellationTokenSource _cancellationTokenSource;

        private GameFeatureManager _gameFeatureManager;

        private SpinFacade _spinFacade;

        public MagicShowRespinRequestor(PluginFeatures pluginFeatures, 
            IRequestFacade requestFacade,
            IGameService gameService,
            GameInfo gameInfo,  
            ResponseConverter responseConverter, 
            CancellationTokenSource cancellationTokenSource)
        {
            _pluginFeatures = pluginFeatures;
            _requestFacade = requestFacade;
            _gameService = gameService;
            _gameInfo = gameInfo;
            _responseConverter = responseConverter;
            _cancellationTokenSource = cancellationTokenSource;
        }
        
        public void Initialize(GameFeatureManager gameFeatureManager)
        {
            _gameFeatureManager = gameFeatureManager;
            _spinFacade = new SpinFacade(_requestFacade, _gameService, _responseConverter, null);
        }
        
        public async Task<SpinResponse> DoRespinRequest()
        {
            try
            {
                return await _spinFacade.SpinAsync(_gameFeatureManager, _gameInfo.gameSubTypeId, null, _cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                // A cancelled request yields null instead of an exception, so callers must check
                // for null; other exceptions still propagate.
                return null;
            }
        }

        /// <summary>
        /// Returns (reel, row, new icon) for each cell whose icon differs from the previous grid,
        /// skipping cells whose new icon is 15 or 1. The previous grid must have at least as many
        /// reels, and rows per reel, as the current one, or the list indexer throws.
        /// </summary>
        public List<Tuple<int, int, int>> GetCloningPotitions(
            List<List<int>> currentViewReels, 
            List<List<int>> previousViewReels)
        {
            var result = new List<Tuple<int, int, int>>();

            for (int i = 0; i < currentViewReels.Count; i ++)
            {
                for (int j = 0; j < currentViewReels[i].Count; j++)
                {
                    var curv = currentViewReels[i][j];
                    var prev = previousViewReels[i][j];
                    if (curv != prev)
                    {
                        // For example, current [[4, 15], [7]] against previous [[4, 3], [2]] gives
                        // only (1, 0, 7), because reel 0 row 1 changed to 15 and is skipped.
                        if (curv != 15 && curv != 1) result.Add(new Tuple<int,int,int>(i, j, curv));
                    }
                }
            }
            
            return result;
        }
    }
}
