/*
 * Copies one base-side engine, chosen by slot index from the FromMode engines, into the first
 * ToMode engine through the base class's CopyEngineToEngine.
 */
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotSwitcher.SlotModes;

namespace ZALVETIA.Machines.Slot.Slot.Slot280.ReelCopier.BaseGameAndFreeSpins
{
    internal class Slot280BaseGameToFreeSpinsReelCopier : Slot280AbstractReelCopier
    {
        public Slot280BaseGameToFreeSpinsReelCopier(Slot280GameMode fromMode, Slot280GameMode toMode, Slot280SlotConfigurator slotConfigurator) : base(fromMode, toMode, slotConfigurator)
        {
        }


        public override void CopyReels(int slotIndex)
        {
            var engines = SlotConfigurator.GetEnginesByMode(FromMode);

            // An out-of-range index returns without copying; with three engines, 3 or -1 is
            // rejected.
            if (slotIndex < 0 || slotIndex >= engines.Count)
                return;

            ReelEngine engine = engines[slotIndex];

            // Only the first ToMode engine receives reels, and First throws if ToMode has no
            // engines.
            ReelEngine toEngine = SlotConfigurator.GetEnginesByMode(ToMode).First();

            CopyEngineToEngine(engine, toEngine);
        }
    }
}
