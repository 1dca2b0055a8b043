/*
 * Maps between global reel positions across several engines and per-engine positions, using the
 * column counts from each engine's graphics params, in order. The engines sit side by side. A
 * global reel index splits into an engine index and a local reel, and GetResponseReelIndex joins
 * the two back together.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot141.Engine
{
    public class Slot141EngineHelper : SlotComponent, IEngineHelper
    {
        protected virtual List<IGraphicsSlotParams> MultiEngineParams { get; set; }

        public override void Initialize()
        {
            MultiEngineParams = ((MultiEngineSlotParams)MachineEnvironment.SlotParams).Params;
        }

        public int GetEngineIndex(int reel)
        {
            // Example with columns 3 and 5: reel 4 minus 3 leaves 1, so the index becomes 1; minus
            // 5 gives -4, so the loop stops and the result is 1. A reel beyond all columns returns
            // the engine count.
            int index = 0;
            foreach (var graphicsSlotParams in MultiEngineParams)
            {
                reel -= graphicsSlotParams.SlotColumns;
                if (reel < 0)
                {
                    break;
                }

                index++;
            }

            return index;
        }

        public int GetReelIndex(int reel)
        {
            foreach (var graphicsSlotParams in MultiEngineParams)
            {
                if (reel - graphicsSlotParams.SlotColumns < 0)
                {
                    // Here reel is already below SlotColumns, so the modulo leaves it unchanged.
                    // Reels past all engines return -1.
                    return reel % graphicsSlotParams.SlotColumns;
                }

                reel -= graphicsSlotParams.SlotColumns;
            }

            return -1;
        }

        public int GetResponseReelIndex(int engineIndex, int reelIndex)
        {
            if (engineIndex == 0)
            {
                return reelIndex;
            }

            int reelIndexOffset = 0;
            // Sums the columns of all earlier engines. With columns 3 and 5, engine 1 reel 2 gives
            // 3 + 2 = 5.
            for (int i = 0; i < engineIndex; i++)
            {
                reelIndexOffset += MultiEngineParams[i].SlotColumns;
            }

            return reelIndexOffset + reelIndex;
        }
    }
}
