using System;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotSwitcher.SlotModes;

namespace ZALVETIA.Machines.Slot.Slot.Slot280.ReelCopier
{
    /// <summary>
    /// Carries the icons shown from one of Slot280's modes to another as it switches: a copier of each pair of modes
    /// says which engine's icons go to which engine.
    /// </summary>
    internal abstract class Slot280AbstractReelCopier
    {
        protected Slot280AbstractReelCopier(Slot280GameMode fromMode, Slot280GameMode toMode, Slot280SlotConfigurator slotConfigurator)
        {
            FromMode = fromMode;
            ToMode = toMode;
            SlotConfigurator = slotConfigurator;
        }

        protected Slot280GameMode FromMode { get; }

        protected Slot280GameMode ToMode { get; }

        protected Slot280SlotConfigurator SlotConfigurator { get; }

        public abstract void CopyReels(int slotIndex);

        /// <summary>The icons the first engine stopped on, set in place on the second, on the cells both have.</summary>
        protected static void CopyEngineToEngine(ReelEngine engine, ReelEngine toEngine)
        {
            var reels = Math.Min(engine.ReelConfig.ReelCount, toEngine.ReelConfig.ReelCount);
            var lines = Math.Min(engine.ReelConfig.LineCount, toEngine.ReelConfig.LineCount);
            for (var reel = 0; reel < reels; reel++)
            {
                for (var line = 0; line < lines; line++)
                {
                    toEngine.SetIconId(reel, line, engine.GetStopedIconIndex(reel, line));
                }
            }
        }
    }
}
