/*
 * Switches which engines of the multi-engine reel set are active as the re-spins start and end.
 * For re-spins it takes each of the five reels' height, from the start-game answer when restoring
 * or from the reel's top icon otherwise. It posts that height to the reel's background state
 * machine and turns on the matching sub-block of the reel's configured engine range, recording
 * those engines for the re-spin detectors. The heights are kept so that ActivateBaseGameEngines
 * can later turn on one base engine per reel. Each run is traced, and the trace is logged when a
 * re-spins crash event arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot424.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.Respins;
using Evtero;
using Evtero.Entities;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.Components;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using XLog;

using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Slot.Slot242;
using Index = Evtero.Entities.Index;
namespace ZALVETIA.Machines.Slot.Slot.Slot424.ReelEngine
{
    public class Slot424EngineActivator : IDisposable, IListener<Slot424ReSpinsCrashOccursEvent>
    {
        /// <summary>
        /// Number of reels walked in ActivateRespinEngines, so RangeStarts and RangeEnds need at
        /// least this many entries.
        /// </summary>
        private const int ReelsSize = 5;
        /// <summary>
        /// Engines per reel in the base-game layout. MaxEngineSize is the tallest height; both feed
        /// the index formula in ActivateBaseGameEngines.
        /// </summary>
        private const int BatchSize = 4;
        private const int MaxEngineSize = 6;
        private readonly IFeaturesErrorsEventStream _featuresErrorsEventStream;
        private readonly IEventAggregator _eventAggregator;
        private readonly IResponseProvider<Slot424MaasStartGameModel> _startModel;
        private readonly IResponseProvider<Slot424MaasSpinModel> _spinModel;
        // Lazy: the engines are built on the slot's params, which take this activator for their re-spins' detectors.
        private readonly Lazy<IMultiReelEngine> _multiReelEngine;
        /// <summary>
        /// Resolved on first use by BfSearch over the slot scene, then reused for every reel's
        /// state node lookup.
        /// </summary>
        private readonly Lazy<ControlNode> _reelSlotBg;
        private readonly Slot424ReelEngineHelper _reelEngineHelper;
        private readonly Slot424DefaultReSpinsConfig _reSpinsConfig;
        /// <summary>
        /// Maps engine index to reel height for the engines the latest ActivateRespinEngines turned
        /// on; Slot424RespinActivityEngineDetector checks membership here.
        /// </summary>
        public Dictionary<int, int> ActiveReSpinEngineIndexes { get; } = new Dictionary<int, int>();
        /// <summary>
        /// The same engines, keyed by Point(reel index, line index) as worked out by
        /// Slot424ReelEngineHelper from the engine index.
        /// </summary>
        public Dictionary<Point, ZALVETIA.Machines.Core.ReelEngine> ActiveReSpinEnginePosition { get; } = new Dictionary<Point, ZALVETIA.Machines.Core.ReelEngine>();
        /// <summary>
        /// Maps reel index to height. ActivateRespinEngines fills it with Add and
        /// ActivateBaseGameEngines empties it, so a second ActivateRespinEngines without
        /// ActivateBaseGameEngines in between throws on the duplicate reel key.
        /// </summary>
        private readonly Dictionary<int, int> _currentReelSizeMapping = new Dictionary<int, int>();

        /// <summary>
        /// Step-by-step log of the latest ActivateRespinEngines, kept until the next call. If that
        /// run throws, it holds the steps reached before the throw.
        /// </summary>
        private readonly StringBuilder _traces = new StringBuilder();

        public Slot424EngineActivator(IFeaturesErrorsEventStream featuresErrorsEventStream, IEventAggregator eventAggregator,
            IResponseProvider<Slot424MaasStartGameModel> startModel, IResponseProvider<Slot424MaasSpinModel> spinModel,
            Lazy<IMultiReelEngine> multiReelEngine, ISlotSceneProvider slotSceneProvider, Slot424ReelEngineHelper reelEngineHelper, 
            Slot424DefaultReSpinsConfig reSpinsConfig)
        {
            _featuresErrorsEventStream = featuresErrorsEventStream;
            _eventAggregator = eventAggregator;
            _startModel = startModel;
            _spinModel = spinModel;
            _multiReelEngine = multiReelEngine;
            _reelEngineHelper = reelEngineHelper;
            _reSpinsConfig = reSpinsConfig;
            _reelSlotBg = new Lazy<ControlNode>(() => slotSceneProvider.SlotScene.BfSearch<ControlNode>("reel_bg_0"));
            _eventAggregator.AddListener(this);
        }

        /// <summary>
        /// ActivateRespinEngines only switches engines on, so engines from earlier runs stay active
        /// unless this runs first.
        /// </summary>
        public void DeactivateAllEngines()
        {
            foreach (var reelEngine in _multiReelEngine.Value.ReelEngines)
            {
                reelEngine.Active = false;
            }
            ActiveReSpinEngineIndexes.Clear();
            ActiveReSpinEnginePosition.Clear();
        }
        
        public void ActivateRespinEngines(bool restore = false)
        {
            _traces.Clear();
            _traces.AppendLine("Slot424EngineActivator.ActivateRespinEngines called with restore = " + restore);
            ActiveReSpinEngineIndexes.Clear();
            ActiveReSpinEnginePosition.Clear();
            _traces.AppendLine("Cleared ActiveReSpinEngineIndexes and ActiveReSpinEnginePosition");

            var rangeIndex = 0;
            // Before any spin the start-game reels are transposed so that, as with the spin
            // answer, viewReels[reelIndex] holds that reel's icons.
            var viewReels = _spinModel.Current == null ? _startModel.Current.ViewReels.Transpose() : _spinModel.Current.ViewReels;
            
            for (int reelIndex = 0; reelIndex < ReelsSize; reelIndex++)
            {
                _traces.AppendLine($"Processing reel {reelIndex}");
            
                var reel = viewReels[reelIndex];
                _traces.AppendLine($"Reel: {string.Join(", ", reel)}");
            
                // Restoring takes the height the start-game answer sent; otherwise GetSizeByIcon
                // maps the top icon's id to a height.
                var currentReelSize = restore ? _startModel.Current.WaysCountInfoModel.IconsCountByReelPosition[reelIndex] : GetSizeByIcon(reel[0]);
                _currentReelSizeMapping.Add(reelIndex, currentReelSize);
                _traces.AppendLine($"Reel {reelIndex} size set to {currentReelSize}");
            
                // The state event is the height less two. For example, reel 0 with height 5 posts
                // "3" to node reel_rs_1.
                _reelSlotBg.Value.FindById<ControlNode>($"reel_rs_{reelIndex + 1}").PostStateMachineEvent($"{currentReelSize - 2}");
                _traces.AppendLine($"Posted state machine event for reel {reelIndex} with size {currentReelSize - 2}");
            
                var rangeIndices = _reSpinsConfig.RangeStarts.ToList();
                var rangeEnds = _reSpinsConfig.RangeEnds.ToList();
                _traces.AppendLine("Range starts: " + string.Join(", ", rangeIndices));
                _traces.AppendLine("Range ends: " + string.Join(", ", rangeEnds));
            
                // An inclusive run of engine indices for this reel. For example, start 5 and end
                // 22 give the 18 indices 5 through 22.
                var range = Enumerable.Range(rangeIndices[rangeIndex], rangeEnds[rangeIndex] - rangeIndices[rangeIndex] + 1).ToList();
                _traces.AppendLine($"Selected range for reel {reelIndex}: {string.Join(", ", range)}");
            
                var requests = new List<int>();
                // Takes PossibleEngineRequests up to and including the first entry equal to the
                // height; if no entry matches, all are taken.
                foreach (var possibleEngineRequest in _reSpinsConfig.PossibleEngineRequests)
                {
                    requests.Add(possibleEngineRequest);
                    if (possibleEngineRequest == currentReelSize)
                    {
                        break;
                    }
                }
                _traces.AppendLine($"Requests for reel {reelIndex}: {string.Join(", ", requests)}");
            
                // The range is cut into consecutive chunks of those sizes. For example, requests
                // 6, 5, 4 on 5..22 give 5..10, 11..15 and 16..19, and the last chunk holds four
                // engines for height 4.
                var subsets = GetSubsets(range, requests);
                _traces.AppendLine($"Subsets for reel {reelIndex}: {string.Join("; ", subsets.Select(subset => string.Join(", ", subset)))}");
            
                foreach (var engineIndex in subsets.Last())
                {
                    _multiReelEngine.Value.ReelEngines[engineIndex].Active = true;
                    ActiveReSpinEngineIndexes.Add(engineIndex, currentReelSize);
                    ActiveReSpinEnginePosition.Add(new Point(_reelEngineHelper.GetReelIndexForEngine(engineIndex),_reelEngineHelper.GetLineIndexForEngine(engineIndex)), _multiReelEngine.Value.ReelEngines[engineIndex]);
                    _traces.AppendLine($"Activated engine {engineIndex} with size {currentReelSize}");
                }
            
                rangeIndex++;
            }
            
            _traces.AppendLine("Slot424EngineActivator.ActivateRespinEngines completed");
        }

        public void ActivateBaseGameEngines()
        {
            for (var batchIndex = 0; batchIndex < _currentReelSizeMapping.Count; batchIndex++)
            {
                var reelSize = _currentReelSizeMapping[batchIndex];
                // One engine per reel, at index = 4 × reel + 6 − height, so heights 6, 5, 4, 3
                // pick offsets 0 to 3. For example, reel 1 at height 5 uses engine 5.
                var globalReelIndex = BatchSize * batchIndex + MaxEngineSize - reelSize;
                _multiReelEngine.Value.ReelEngines[globalReelIndex].Active = true;
                SetCurrentIconsForEngine(globalReelIndex, _reSpinsConfig.EngineIconMapping[reelSize].ToList());
            }

            _currentReelSizeMapping.Clear();
        }

        private void SetCurrentIconsForEngine(int reelEngineIndex, List<int> icons)
        {
            var reel = _multiReelEngine.Value.ReelEngines[reelEngineIndex];
            Index iconIndex = reel.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            for (int reelIndex = 0; reelIndex < reel.ReelConfig.ReelCount; reelIndex++)
            {
                // Runs to LineCount inclusive, so LineCount + 1 positions per reel get an icon;
                // positions without a force-stopped entity are skipped by the null check.
                for (int lineIndex = 0; lineIndex <= reel.ReelConfig.LineCount; lineIndex++)
                {
                    var icon = Slot242Helper.GetRandomItem(icons);
                    reel.GetForceStopedEntity(reelIndex, lineIndex)?.Set(iconIndex, icon);
                }
            }
        }

        private int GetSizeByIcon(int headIconId)
        {
            // Entries are tried in rising Value order, and the first whose Value is at least the
            // icon id gives the height. For example, with 3→10 and 4→20, icon 15 gives 4, and an
            // id above every Value throws.
            foreach (var item in _reSpinsConfig.EngineSizeByIcon.AsEnumerable().OrderBy(x => x.Value))
            {
                if (headIconId <= item.Value)
                {
                    return item.Key;
                }
            }
            
            throw new ArgumentOutOfRangeException($"This icon should not be present in Respin {headIconId}");
        }
        
        private List<List<int>> GetSubsets(List<int> range, List<int> requests)
        {
            var subsets = new List<List<int>>();
            var index = 0;
            foreach (var request in requests)
            {
                var subset = range.Skip(index).Take(request).ToList();
                subsets.Add(subset);
                index += request;
            }
            
            return subsets;
        }

        public void Handle(Slot424ReSpinsCrashOccursEvent message)
        {
            _featuresErrorsEventStream.LogFeatureError(GameErrorsEventType.Slot_Feature_Error_Base_Game, "Slot 424 ReSpins Crash Occurs", _traces.ToString());
        }

        public void Dispose()
        {
            _eventAggregator.RemoveListener(this);
        }
    }
}
