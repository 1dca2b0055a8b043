/*
 * Wraps another spin requestor and, after each non-null response, splits the full reel grid into
 * per-engine data in the multi-engine response holder. For each engine it records whether the
 * engine is active. It then stores either the engine's extracted view reels and win lines or a
 * blank grid of its own size with no lines. Outside respins it then runs the dynamic reel engines
 * processor under the current stage's cancellation token, so an awaited DoRequest completes only
 * after that processing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelNetAPI.Model;
using ZALVETIA.Machines.Shared.Slot.Config;
using ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot424.DynamicReelEngines;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Ext;
using Slots.Common.StagesBase;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.SpinRequestor
{
    internal class Slot424MultiEngineSpinRequestor : ISpinRequestor<SpinResponse>
    {
        private readonly IStageHolder _stageHolder;
        private readonly DefaultParamsConfig _paramsConfig;
        private readonly Slot424DynamicReelEnginesProcessor _slot424DynamicReelEnginesProcessor;
        private readonly ISpinRequestor<SpinResponse> _spinRequestor;
        private readonly IMultiEngineResponseHolder _responseHolder;
        private readonly IMultiEngineReelMapping _reelMapping;
        private readonly IMultiReelEngine _reelEngines;
        private readonly IMultiEngineSlotParams _slotParams;
        protected readonly IResponseProvider<SpinResponse> _responseProvider;
        /// <summary>
        /// This is the index of an engine that is never reported active yet still receives real sub
        /// reels and win lines; the default -1 matches no engine index.
        /// </summary>
        private readonly int _animEngineIndex;

        public Slot424MultiEngineSpinRequestor(IStageHolder stageHolder, DefaultParamsConfig paramsConfig,
            Slot424DynamicReelEnginesProcessor slot424DynamicReelEnginesProcessor, ISpinRequestor<SpinResponse> spinRequestor,
            IMultiEngineResponseHolder responseHolder, IMultiEngineReelMapping reelMapping,
            IMultiReelEngine reelEngines, IMultiEngineSlotParams slotParams,
            IResponseProvider<SpinResponse> responseProvider, int animEngineIndex = -1)
        {
            _stageHolder = stageHolder;
            _paramsConfig = paramsConfig;
            _slot424DynamicReelEnginesProcessor = slot424DynamicReelEnginesProcessor;
            _spinRequestor = spinRequestor;
            _responseHolder = responseHolder;
            _reelMapping = reelMapping;
            _reelEngines = reelEngines;
            _slotParams = slotParams;
            _responseProvider = responseProvider;
            _animEngineIndex = animEngineIndex;
        }

        public virtual async Task<SpinResponse> DoRequest()
        {
            var response = await _spinRequestor.DoRequest();

            if (response != null)
                await UpdateOnResponseReceived(response);

            return response;
        }

        protected Task UpdateOnResponseReceived(SpinResponse response)
        {
            // The holder is cleared before being refilled for every engine index below
            // ReelEngines.Count.
            _responseHolder.Clear();
            for (var i = 0; i < _reelEngines.ReelEngines.Count; ++i)
            {
                var slotParams = _slotParams.Params[i];
                // The provider's Current is passed as the previous response for the activity
                // check.
                var isEngineActive = IsEngineActive(i, response.ViewReels, response, _responseProvider.Current);
                _responseHolder.IsActiveEngines[i] = isEngineActive;

                if (isEngineActive || i == _animEngineIndex)
                {
                    _responseHolder.SubViewReels[i] = ExtractSubViewReels(i, response.ViewReels);
                    _responseHolder.SubWinLines[i] = ExtractSubWinLines(i, response.WinLines);
                }
                else
                {
                    // Inactive engines get a generated grid sized from their own params, so every
                    // looped engine index still has view reels and a non-null win line list.
                    _responseHolder.SubViewReels[i] =
                        ViewReelsExtensions.Generate(slotParams.ReelCount, slotParams.LineCount);
                    _responseHolder.SubWinLines[i] = new List<Line>(0);
                }
            }

            if (IsInRespins())
                return Task.CompletedTask;

            return _slot424DynamicReelEnginesProcessor.ProcessAsync(_stageHolder.CurrentStage.StageCancellationToken);
        }

        protected virtual bool IsEngineActive(int index, List<List<int>> viewReels, SpinResponse current,
            SpinResponse previous)
        {
            return _reelMapping.ReelMappings[index].IsActive(viewReels, current, previous)
                   && index != _animEngineIndex;
        }

        protected List<List<int>> ExtractSubViewReels(int index, List<List<int>> viewReels)
        {
            return _reelMapping.ReelMappings[index].ExtractSubViewReels(viewReels);
        }

        protected List<Line> ExtractSubWinLines(int index, List<Line> winLines)
        {
            // Engines are grouped by ReelCount - 1: with ReelCount 5, indices 0 to 3 give
            // reelPosition 0 and indices 4 to 7 give 1. ReelCount must exceed 1, or the division
            // throws.
            var reelPosition = index / (_paramsConfig.ReelCount - 1);
            // Only the first win line is read. Its icon indexes are kept where the index modulo
            // the current view reels count equals reelPosition, so with 5 reels and reelPosition 1
            // the indexes 1, 6 and 11 survive.
            var winLinesForFirstLine =
                winLines.FirstOrDefault()?.IconsIndexes.Where(position =>
                    position % _responseProvider.Current.ViewReels.Count == reelPosition)
                    .ToList();
            // The kept indexes become a single line numbered reelPosition + 1.
            return winLinesForFirstLine.IsNullOrEmpty()
                ? new List<Line>()
                : new List<Line> {new Line {LineIndex = reelPosition + 1, IconsIndexes = winLinesForFirstLine}};
        }

        private bool IsInRespins()
        {
            // With a previous response, respins need a positive count now and a non-negative one
            // before. For example, Current 2 with Previous 0 counts as in respins, while Current 0
            // does not.
            return _responseProvider.Previous != null ?
                _responseProvider.Current.ReSpinCount > 0 && _responseProvider.Previous.ReSpinCount >= 0 :
                _responseProvider.Current.ReSpinCount > 0;
        }
    }
}
