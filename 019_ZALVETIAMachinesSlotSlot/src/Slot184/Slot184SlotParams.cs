using ContentSystem.Scenes;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Slot.Slot184
{
    /// <summary>
    /// Machine 184's reels: one slot of 5 reels by 3 rows, the default's, on the
    /// older scenes (V2) that its jackpot panel, good fortune and popups read.
    /// </summary>
    internal class Slot184SlotParams : SeparatedResourceSlotParams
    {
        public Slot184SlotParams()
        {
            SceneVersion = SceneVersion.V2;
        }
    }
}
