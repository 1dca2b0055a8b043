/*
 * Works out which engines of the multi reel engine match a ways layout. The layout comes from a
 * response: the current spin, or else the start-game response. Each (reel position, icon count)
 * entry is turned into an engine id through the controller's reverse map. The result is keyed
 * either by engine id or by reel position. During respins, the position lookup instead returns the
 * single engine that the engine activator holds for the given icon.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.DynamicReelEngines;
using ZALVETIA.Machines.Shared.Slot.MegaWays.Api.Model;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot424.Model;
using ZALVETIA.Machines.Slot.Slot.Slot424.ReelEngine;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.DynamicReelEngines
{
    using ReelEngine = ZALVETIA.Machines.Core.ReelEngine;

    public class Slot424DynamicReelEnginesProvider : IDynamicReelEnginesProvider
    {
        private readonly DynamicReelEnginesConfigController _reelEnginesConfigController;
        private readonly IResponseProvider<Slot424MaasStartGameModel> _startModel;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IResponseProvider<Slot424MaasSpinModel> _spinModel;
        private readonly ICondition _isRespinsCondition;
        private readonly Slot424EngineActivator _engineActivator;

        public Slot424DynamicReelEnginesProvider(IMultiReelEngine multiReelEngine, DynamicReelEnginesConfigController reelEnginesConfigController, IResponseProvider<Slot424MaasStartGameModel> startModel, IResponseProvider<Slot424MaasSpinModel> spinModel, IConditionProvider conditionProvider, Slot424EngineActivator engineActivator)
        {
            _reelEnginesConfigController = reelEnginesConfigController;
            _startModel = startModel;
            _multiReelEngine = multiReelEngine;
            _spinModel = spinModel;
            _engineActivator = engineActivator;
            _isRespinsCondition = conditionProvider.GetCondition<ICondition>("IsReSpins");
        }

        public IDictionary<int, ReelEngine> GetNewReelEngines()
        {
            // Before any spin response exists, the layout comes from the start-game response.
            var waysCount = _spinModel.Current?.WaysCountInfoModel ?? _startModel.Current.WaysCountInfoModel;

            return GetReelEnginesById(waysCount);
        }
        
        /// <summary>
        /// The result is keyed by reel position (iconIndex.X in respins), not by engine id.
        /// </summary>
        public IDictionary<int, ReelEngine> GetNewReelEnginesByPosition(Point iconIndex)
        {
            if (_isRespinsCondition.IsSatisfied())
            {
                // iconIndex must be a key of ActiveReSpinEnginePosition, or the indexer throws.
                return GetRespinEnginesByPosition(iconIndex);
            }
            
            var waysCount = _spinModel.Current?.WaysCountInfoModel ?? _startModel.Current.WaysCountInfoModel;
            return GetReelEnginesByPosition(waysCount);
        }

        private IDictionary<int, ReelEngine> GetRespinEnginesByPosition(Point iconIndex)
        {
            return new Dictionary<int, ReelEngine>()
            {
                { iconIndex.X, _engineActivator.ActiveReSpinEnginePosition[iconIndex] } 
            };
        }

        public IDictionary<int, ReelEngine> GetPrevReelEngines()
        {
            // When there is no previous spin, the start-game layout is used. So on the first spin
            // the processor compares the start-game layout with the first spin's layout.
            var waysCount = _spinModel.Previous?.WaysCountInfoModel ?? _startModel.Current.WaysCountInfoModel;

            return GetReelEnginesById(waysCount);
        }

        /// <summary>
        /// Using the module's map, position 2 with 5 icons becomes DynamicReelIndex(2, 5), then
        /// engine id 9, stored under key 9. A pair that is not in the map throws
        /// KeyNotFoundException.
        /// </summary>
        private IDictionary<int, ReelEngine> GetReelEnginesById(WaysCountInfoModel waysCount)
        {
            var reelEngines = new Dictionary<int, ReelEngine>();
            foreach (var reelPosition in waysCount.IconsCountByReelPosition)
            {
                var engineId = _reelEnginesConfigController.ReelIdByDynamicReelEngineIndex[new DynamicReelIndex(reelPosition.Key, reelPosition.Value)];
                reelEngines[engineId] = _multiReelEngine.ReelEngines[engineId];
            }

            return reelEngines;
        }
        
        /// <summary>
        /// The same lookup as GetReelEnginesById, but the entry is stored under the reel position.
        /// Position 2 with 5 icons gives key 2 mapped to engine 9.
        /// </summary>
        private IDictionary<int, ReelEngine> GetReelEnginesByPosition(WaysCountInfoModel waysCount)
        {
            var reelEngines = new Dictionary<int, ReelEngine>();
            foreach (var reelPosition in waysCount.IconsCountByReelPosition)
            {
                var engineId = _reelEnginesConfigController.ReelIdByDynamicReelEngineIndex[new DynamicReelIndex(reelPosition.Key, reelPosition.Value)];
                reelEngines[reelPosition.Key] = _multiReelEngine.ReelEngines[engineId];
            }

            return reelEngines;
        }
    }
}
