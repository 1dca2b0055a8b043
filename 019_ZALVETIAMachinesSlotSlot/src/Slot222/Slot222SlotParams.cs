/*
 * Configures a 5x3 slot for scene version 3 with a single reel mapping. The mapping covers the
 * whole 5x3 view, uses win lines mapping (1, 50) and an engine detector that is always active. One
 * symbol-icons graphics entry is added to Params, and each engine's icon enumerator takes its
 * super symbols from that entry.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;
using ReelsEngine;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot222
{
    internal class Slot222SlotParams : MultiEngineSlotParams
    {
        public override SceneVersion SceneVersion => SceneVersion.V3;
        protected override Size ViewReelsSize => new Size(5, 3);

        /// <summary>
        /// Both base arguments are -1. The super symbol and scatter icon lists set here have the
        /// same values as those given to the graphics parameters below.
        /// </summary>
        public Slot222SlotParams() : base(-1, -1) 
        {
            SuperSymbols = new List<Symbol>() { new Symbol(3, 3, 1) };
            ScatterIcons = new List<IconDescr>()
            {
                new IconDescr(1, 1),
                new IconDescr(14, 1),
            };
        }

        protected override void DefineSlotParams()
        {
            // This adds one entry to Params, so index 0 is the only engine index that
            // CreateIconEnumerator can read.
            Params.Add(GetSymbolGraphicsSlotParams());
        }

        protected override void DefineMapReels()
        {
            ReelMappings.Add(new MultiEngineReelMapping(new Rectangle(ViewReelsSize), ViewReelsSize, new WinLinesMapping(1, 50), new AlwaysActiveEngineDetector()));
        }

        private DefaultGraphicsSlotParams GetSymbolGraphicsSlotParams()
        {
            return new SymbolIconsSlotParams
            {
                ResourceConvention = new MultiEngineResourceNameConvention(),
                SuperSymbols = new List<Symbol>() { new Symbol(3, 3, 1) },
                ScatterIcons = new List<IconDescr>
                {
                    new IconDescr(1, 1),
                    new IconDescr(14, 1),
                }
            };
        }

        public override IResourceNameConvention CreateResourceConvention()
        {
            return new MultiEngineResourceNameConvention();
        }

        protected override IIconEnumerator CreateIconEnumerator(int engineIndex, int slotColumns, int slotRows)
        {
            // The super symbols come from Params at engineIndex, so DefineSlotParams must already
            // have filled that slot. The mapping i => i passes icon indexes through unchanged.
            return new SymbolEnumerator(slotColumns, slotRows, Params[engineIndex].SuperSymbols, i => i, null);
        }
    }
}
