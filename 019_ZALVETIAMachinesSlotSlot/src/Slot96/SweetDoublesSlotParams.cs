/*
 * Slot parameters that use the stop footer and V2 scenes, with a Sweet Doubles icon enumerator
 * sized by the slot's columns and rows.
 */
using ZALVETIA.Machines.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot49;
using ReelsEngine;
using ContentSystem.Scenes;


namespace ZALVETIA.Machines.Slot.Slot.Slot96
{
    internal class SweetDoublesSlotParams : NWaysGraphicsSlotParams
    {
        public SweetDoublesSlotParams()
        {
            FooterType = FooterType.Stop;
            SceneVersion = SceneVersion.V2;
        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new SweetDoublesIconEnumerator(SlotColumns, SlotRows);
        }
    }
}
