using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot;
using ZALVETIA.Machines.Slot.MultiEngine;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.Decorators
{
    /// <summary>
    /// A spin request whose response is split over the engines of a multi-engine slot: each engine that plays it
    /// (its mapping's detector; never the animation engine) gets its part of the view and the win lines its mapping
    /// gives it, numbered on the engine and their icons placed on its part; the others a view of their own size and
    /// no line. The animation engine (-1: none) gets its part and lines all the same.
    /// </summary>
    public class MultiEngineDecoratorSpinRequestor : ISpinRequestor<SpinResponse>
    {
        private readonly ISpinRequestor<SpinResponse> _spinRequestor;
        private readonly IMultiEngineResponseHolder _responseHolder;
        private readonly IMultiEngineReelMapping _reelMapping;
        private readonly IMultiReelEngine _reelEngines;
        private readonly IMultiEngineSlotParams _slotParams;
        protected readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly int _animEngineIndex;

        public MultiEngineDecoratorSpinRequestor(ISpinRequestor<SpinResponse> spinRequestor, IMultiEngineResponseHolder responseHolder,
            IMultiEngineReelMapping reelMapping, IMultiReelEngine reelEngines, IMultiEngineSlotParams slotParams,
            IResponseProvider<SpinResponse> responseProvider, int animEngineIndex = -1)
        {
            _spinRequestor = spinRequestor;
            _responseHolder = responseHolder;
            _reelMapping = reelMapping;
            _reelEngines = reelEngines;
            _slotParams = slotParams;
            _responseProvider = responseProvider;
            _animEngineIndex = animEngineIndex;
        }

        /// <summary>A null response is handed on as it is, nothing split.</summary>
        public virtual async Task<SpinResponse> DoRequest()
        {
            var response = await _spinRequestor.DoRequest();
            if (response != null)
                UpdateOnResponseReceived(response);
            return response;
        }

        protected void UpdateOnResponseReceived(SpinResponse response)
        {
            _responseHolder.Clear();
            for (var i = 0; i < _reelEngines.ReelEngines.Count; ++i)
            {
                // The provider's current response is still the last one: it is this one's previous.
                var isEngineActive = IsEngineActive(i, response.ViewReels, response, _responseProvider.Current);
                _responseHolder.IsActiveEngines[i] = isEngineActive;
                if (isEngineActive || i == _animEngineIndex)
                {
                    _responseHolder.SubViewReels[i] = _reelMapping.ReelMappings[i].ExtractSubViewReels(response.ViewReels);
                    _responseHolder.SubWinLines[i] = ExtractSubWinLines(i, response.ViewReels.Count, response.WinLines);
                }
                else
                {
                    var engineParams = _slotParams.Params[i];
                    _responseHolder.SubViewReels[i] = ViewReelsExtensions.Generate(engineParams.ReelCount, engineParams.LineCount);
                    _responseHolder.SubWinLines[i] = new List<Line>(0);
                }
            }
        }

        protected virtual bool IsEngineActive(int index, List<List<int>> viewReels, SpinResponse current, SpinResponse previous)
        {
            return _reelMapping.ReelMappings[index].IsActive(viewReels, current, previous) && index != _animEngineIndex;
        }

        /// <summary>
        /// The lines of the engine's range, numbered from 1 on the engine (a range from 0 keeps the view's numbers);
        /// a line's icons (the view's cells row by row) as the engine's cells.
        /// </summary>
        private List<Line> ExtractSubWinLines(int index, int viewReelCount, List<Line> winLines)
        {
            var mapping = _reelMapping.ReelMappings[index];
            var range = mapping.WinLinesMapping;
            var bounds = mapping.Bounds;
            var shift = range.FirstLine > 0 ? range.FirstLine - 1 : 0;
            return (winLines ?? new List<Line>())
                .Where(line => line.LineIndex >= range.FirstLine && line.LineIndex <= range.LastLine)
                .Select(line => new Line
                {
                    LineIndex = line.LineIndex - shift,
                    WinAmount = line.WinAmount,
                    IconsIndexes = line.IconsIndexes?
                        .Select(position => (Reel: position % viewReelCount, Row: position / viewReelCount))
                        .Where(cell => cell.Reel >= bounds.X && cell.Reel < bounds.X + bounds.Width &&
                                       cell.Row >= bounds.Y && cell.Row < bounds.Y + bounds.Height)
                        .Select(cell => (cell.Row - bounds.Y) * bounds.Width + cell.Reel - bounds.X)
                        .ToList()
                })
                .ToList();
        }
    }
}
