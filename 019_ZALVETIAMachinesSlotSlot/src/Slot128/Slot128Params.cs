/*
 * Keeps the Slot66 parameters, sets a machine-name footer and V2 scenes, and supplies a
 * Slot128IconEnumerator, which clamps icon ids, sized by the inherited columns and rows.
 */
using Evtero.Scene.V2;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;
using ReelsEngine;
using ZALVETIA.Machines.Slot.Slot.Slot66;

namespace ZALVETIA.Machines.Slot.Slot.Slot128
{
    internal class Slot128Params : Slot66Params
    {
        public Slot128Params()
        {
            FooterType = FooterType.MachineName;
            SceneVersion = SceneVersion.V2;

        }

        public override IIconEnumerator CreateIconEnumerator()
        {
            return new Slot128IconEnumerator(SlotColumns, SlotRows);
        }
    }
}
