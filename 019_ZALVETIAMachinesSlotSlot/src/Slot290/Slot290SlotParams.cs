using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;
using ReelsEngine;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot290
{
    /// <summary>
    /// Slot290's slot, and 340's (no file gives their size: one always-active engine with a 5 by 3 view and 20 win lines, invented, in
    /// the form of 222's), the engine 290's slot switcher's modes show and whose reels 340's fake reels' module fills.
    /// </summary>
    public class Slot290SlotParams : MultiEngineSlotParams
    {
        public override SceneVersion SceneVersion => SceneVersion.V3;
        protected override Size ViewReelsSize => new Size(5, 3);

        public Slot290SlotParams() : base(-1, -1)
        {
        }

        protected override void DefineSlotParams()
        {
            Params.Add(new SymbolIconsSlotParams { ResourceConvention = new MultiEngineResourceNameConvention() });
        }

        protected override void DefineMapReels()
        {
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(ViewReelsSize), ViewReelsSize, new WinLinesMapping(1, 20), new AlwaysActiveEngineDetector()));
        }

        public override IResourceNameConvention CreateResourceConvention()
        {
            return new MultiEngineResourceNameConvention();
        }

        protected override IIconEnumerator CreateIconEnumerator(int engineIndex, int slotColumns, int slotRows)
        {
            return new SymbolEnumerator(slotColumns, slotRows, Params[engineIndex].SuperSymbols, i => i, null);
        }
    }
}
