/*
 * Chooses which reel engine of a multi-engine setup serves a position and maps icon indices onto
 * that engine's own reel numbering. Single mode always uses engine 0. Double mode sends reels at
 * or beyond ReelCount to engine 2 and the rest to engine 1, and ConvertIconIndex shifts those
 * upper reels back by ReelCount, so callers need both calls.
 */
using ZALVETIA.Machines.Core; 
using ZALVETIA.Machines.Core.BaseGame; 
using ZALVETIA.Machines.Shared.Slot.Components.Jackpot; 
using ZALVETIA.Machines.Shared.Slot.Config; 
using ZALVETIA.Machines.Shared.Slot.MultiEngine; 
using ReelsEngine.Components; 
using Evtero;
using ZALVETIA.Machines.Slot.Slot.Slot451.Api.Dto.MiniGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.ScatLogic
{
    public class Slot451ReelEngineProvider
    {
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly DefaultParamsConfig _paramsConfig;

        public Slot451ReelEngineProvider(IMultiReelEngine multiReelEngine, DefaultParamsConfig paramsConfig)
        {
            _multiReelEngine = multiReelEngine;
            _paramsConfig = paramsConfig;
        }

        public IReelEngine GetSingleReelEngine()
        {
            return _multiReelEngine.ReelEngines[0];
        }

        public IReelEngine GetDoubleReelEngine(int reelPosition)
        {
            if (reelPosition >= _paramsConfig.ReelCount)
            {
                return _multiReelEngine.ReelEngines[2];
            }
            else
            {
                return _multiReelEngine.ReelEngines[1];
            }
        }

        public IconIndex ConvertIconIndex(IconIndex iconIndex)
        {
            if (iconIndex.Reel >= _paramsConfig.ReelCount)
            {
                // Example with ReelCount 5: reel 7 becomes reel 2, keeping line and drawable
                // index; only shifted indices get the final true argument.
                return new IconIndex(iconIndex.Reel - _paramsConfig.ReelCount, iconIndex.Line, iconIndex.DrawableIndex, true);
            }
            return iconIndex;
        }
    }
} 
