/*
 * Clears one re-spin cell by taking the reel engine found at the icon's Line index and writing the
 * empty icon id at its Reel index within that engine.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Shared.Slot.IconsSetter;
using ZALVETIA.Machines.Shared.Slot.SlotMode;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.IconsSetter
{
    internal class Slot409RegularRsIconSetter : SlotReSpinsIconSetterBase
    {
        /// <summary>
        /// The emptyIconId given here goes to the base class and is read back as EmptyIconId
        /// whenever a position is cleared.
        /// </summary>
        public Slot409RegularRsIconSetter(int emptyIconId, ISlotModeEnginesProvider modeEnginesProvider) : base(emptyIconId, modeEnginesProvider)
        {
        }

        public override void SetEmptyIconByPosition(IconIndex iconIndex)
        {
            //Получит определенный ReelEngine
            IReelEngine iReelEngine = ModeEnginesProvider.ReelEngines[iconIndex.Line];
            //Установить в ReelEngine пустой обьект for iconIndex.Reel
            SetIconForEngine(iReelEngine, iconIndex.Reel, EmptyIconId);
        }
    }
}
