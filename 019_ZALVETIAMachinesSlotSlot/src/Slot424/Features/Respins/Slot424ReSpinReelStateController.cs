/*
 * Puts the starting icon on each active respin engine when respins begin. For every engine the
 * activator lists, it reads the icon at that engine's reel and line in the latest view reels.
 * Those reels come from the spin response or, before any spin, from the start-game response. The
 * icon is kept if it is a sticky icon for the engine's size; otherwise the engine shows its mapped
 * blank icon. The icons are written synchronously, so the returned task only joins already
 * completed tasks, wrapped with the token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Slot.Slot424.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.ReelEngine;
using Evtero;
using Evtero.Ext;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.Features.Respins
{
    public class Slot424ReSpinReelStateController
    {
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly Slot424EngineActivator _engineActivator;
        private readonly IResponseProvider<Slot424MaasSpinModel> _responseProvider;
        private readonly Slot424ReelEngineHelper _reelEngineHelper;
        private readonly IResponseProvider<Slot424MaasStartGameModel> _startResponseProvider;
        private readonly Slot424DefaultReSpinsConfig _reSpinsConfig;

        public Slot424ReSpinReelStateController(IMultiReelEngine multiReelEngine, Slot424EngineActivator engineActivator,
            IResponseProvider<Slot424MaasSpinModel> responseProvider, Slot424ReelEngineHelper reelEngineHelper,
            IResponseProvider<Slot424MaasStartGameModel> startResponseProvider, Slot424DefaultReSpinsConfig reSpinsConfig)
        {
            _multiReelEngine = multiReelEngine;
            _engineActivator = engineActivator;
            _responseProvider = responseProvider;
            _reelEngineHelper = reelEngineHelper;
            _startResponseProvider = startResponseProvider;
            _reSpinsConfig = reSpinsConfig;
        }

        /// <summary>
        /// Must run after the activator has filled ActiveReSpinEngineIndexes. Each entry's key is
        /// the engine index and its value is the unique id used to pick that engine's blank icon.
        /// An empty set writes no icons.
        /// </summary>
        public Task SetInitialRespinIconsAsync(CancellationToken token)
        {
            var tasks = new List<Task>();
            
            foreach (var activeEngine in _engineActivator.ActiveReSpinEngineIndexes)
            {
                var engineIndex = activeEngine.Key;
                var blankIconUniqueId = activeEngine.Value;
                var reelEngine = _multiReelEngine.ReelEngines[engineIndex];
                var enginePosition = EnginePosition(engineIndex);
                var engineSize = _reelEngineHelper.GetEngineSizeByIndex(engineIndex);
                
                // Before the first respin response exists, the start-game reels are used instead.
                // Either source is copied into a new outer list.
                var reels = _responseProvider.Current == null
                    ? new List<List<int>>(_startResponseProvider.Current.ViewReels)
                    : new List<List<int>>(_responseProvider.Current.ViewReels);

                if (_responseProvider.Current == null)
                {
                    // The start-game reels are transposed so both sources are read below with the
                    // same [reel][line] indexing.
                    reels = reels.Transpose();
                }
                
                var iconId = reels[enginePosition.X][enginePosition.Y];
                // Example: if the icon at the engine's position is listed in StickyIconsMapping
                // for this engine size, that same icon id is written back; otherwise the engine
                // shows BlankIconsMapping[blankIconUniqueId].
                var iconIdToSet = _reSpinsConfig.StickyIconsMapping[engineSize].Contains(iconId) ? iconId : _reSpinsConfig.BlankIconsMapping[blankIconUniqueId];
                
                tasks.Add(SetIconIdAsync(reelEngine, 0, iconIdToSet));
            }
            
            return Task.WhenAll(tasks).WithCancellation(token);
        }
        
        /// <summary>
        /// Writes the same icon to rows 0 and 1 of the given reel. The work finishes before
        /// returning, so the caller always receives Task.CompletedTask.
        /// </summary>
        private Task SetIconIdAsync(IReelEngine reelEngine, int reelId, int iconId)
        {
            try
            {
                reelEngine.ForceSetIconId(reelId, 0, iconId);
                reelEngine.ForceSetIconId(reelId, 1, iconId);
            }
            catch (Exception)
            {
                
            }
            
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Pairs the helper's reel index (X) with its line index (Y) for the engine, matching the
        /// reels[X][Y] lookup above.
        /// </summary>
        private Point EnginePosition(int engineIndex)
        {
            var reelIndex = _reelEngineHelper.GetReelIndexForEngine(engineIndex);
            var lineIndex = _reelEngineHelper.GetLineIndexForEngine(engineIndex);

            return new Point(reelIndex, lineIndex);
        }
    }
}
