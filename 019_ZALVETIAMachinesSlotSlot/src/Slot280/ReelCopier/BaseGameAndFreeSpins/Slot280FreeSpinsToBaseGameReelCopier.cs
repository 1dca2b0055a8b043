/*
 * Copies the first FromMode engine into the ToMode engine at the given slot index through
 * CopyEngineToEngine, so one shared engine fans back to a chosen slot.
 */
using System.Linq;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotConfiguration;
using ZALVETIA.Machines.Slot.Slot.Slot280.SlotSwitcher.SlotModes;

namespace ZALVETIA.Machines.Slot.Slot.Slot280.ReelCopier.BaseGameAndFreeSpins
{
    internal class Slot280FreeSpinsToBaseGameReelCopier : Slot280AbstractReelCopier
    {
        public Slot280FreeSpinsToBaseGameReelCopier(Slot280GameMode fromMode, Slot280GameMode toMode, Slot280SlotConfigurator slotConfigurator) : base(fromMode, toMode, slotConfigurator)
        {
        }


        public override void CopyReels(int slotIndex)
        {
            // First throws when FromMode has no engines, and this happens before the index is
            // checked.
            ReelEngine engine = SlotConfigurator.GetEnginesByMode(FromMode).First();

            var toEngines = SlotConfigurator.GetEnginesByMode(ToMode);

            // A negative index, or one equal to or above the ToMode engine count, returns with
            // nothing copied.
            if (slotIndex < 0 || slotIndex >= toEngines.Count)
                return;

            ReelEngine toEngine = toEngines[slotIndex];

            CopyEngineToEngine(engine, toEngine);
        }
    }
}
