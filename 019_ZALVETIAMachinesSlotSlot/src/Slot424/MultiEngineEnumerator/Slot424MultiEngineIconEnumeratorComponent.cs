/*
 * Builds the reel strips and initial reels for each engine in Slot424's multi-engine setup.
 * PrepareReels picks a game config for each engine, with engines past index 19 using a config
 * chosen by their size, and prepares regular and free-spin strips from it. PrepareEnumerator then
 * gives each engine's enumerator its regular strips and either its slice of the start-game reels
 * or fake reels when the engine is inactive. It reads the strips that PrepareReels stored, so
 * those must be filled first.
 */
using System.Linq;
using ZALVETIA.Machines.Shared.Slot.MegaWays.Api;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot424.ReelEngine;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.DynamicReelEngines;
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot424.Configs;
using Slots.Common;
using XLog;
using Slots.Common.Analytics.EventStreaming;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.MultiEngineEnumerator
{
    public class Slot424MultiEngineIconEnumeratorComponent : MultiEngineIconEnumeratorComponent
    {
        private const int LastBaseGameEngineIndex = 19;

        private readonly Slot424ReelEngineHelper _reelEngineHelper;
        private readonly IConfigReelsPreparer _multiConfigReelsPreparer;
        private readonly Slot424DefaultReSpinsConfig _reSpinsConfig;

        public Slot424MultiEngineIconEnumeratorComponent(Slot424ReelEngineHelper reelEngineHelper, Slot424DefaultReSpinsConfig reSpinsConfig)
        {
            _reelEngineHelper = reelEngineHelper;
            _reSpinsConfig = reSpinsConfig;
            _multiConfigReelsPreparer = new ShiftIconsConfigReelsPreparer();
        }

        protected override void PrepareReels()
        {
            for (var i = 0; i < _multiEnvironment.EnginesCount; i++)
            {
                var engineIndex = i;
                IGameConfig gameConfig;

                // For example, engine 5 reads _gameConfigs[5], while engine 20 reads _gameConfigs
                // at whatever index EngineToConfigMapping gives for its size; the prepared strips
                // and slot params are still stored and read at i.
                if (i > LastBaseGameEngineIndex)
                {
                    var engineSize = _reelEngineHelper.GetEngineSizeByIndex(i);
                    engineIndex = _reSpinsConfig.EngineToConfigMapping[engineSize];
                }

                gameConfig = _gameConfigs[engineIndex];

                _multiRegularSpinReels[i] = _multiConfigReelsPreparer.PrepareReels(
                    gameConfig.RegularSpinConfig.SpinedReels ?? gameConfig.StaticConfig.SpinedReels, _multiSlotParams.Params[i]);

                // Free-spin strips fall back to the regular strips, then to the static strips,
                // when a config leaves them null.
                _multiFreeSpinReels[i] = _multiConfigReelsPreparer.PrepareReels(
                    gameConfig.FreeSpinConfig.SpinedReels 
                    ?? gameConfig.RegularSpinConfig.SpinedReels 
                    ?? gameConfig.StaticConfig.SpinedReels, _multiSlotParams.Params[i]);
            }
        }
        
        protected override void PrepareEnumerator()
        {
            // The start reels are reversed in order and then transposed before each mapper slices
            // its sub-view from them.
            var initialReels = ((IconEnumeratorComponent)this).GetInitialReels
                .Select(p => p)
                .Reverse()
                .ToList().Transpose();
            
            var startGameResponse = MachineEnvironment.ResponseWrapper.REStartGameResponse;
            var spinResponse = startGameResponse.SpinResponse;

            for (var i = 0; i < _multiEnvironment.EnginesCount; i++)
            {
                var mapper = _reelMappings[i];
                _iconEnumerators[i].SetSpinedReels(_multiRegularSpinReels[i]);
                // Activity comes from the start-game spin response, and an inactive engine gets
                // fake reels sized to its mapper bounds.
                _responseHolder.IsActiveEngines[i] = mapper.IsActive(initialReels, spinResponse);
                
                _iconEnumerators[i].SetInitialReels(_responseHolder.IsActiveEngines[i]
                    ? mapper.ExtractSubViewReels(initialReels).ToLineReel()
                    : CreateFakeInitialReels(i, mapper.Bounds.Width, mapper.Bounds.Height));
            }
        }
    }
}
