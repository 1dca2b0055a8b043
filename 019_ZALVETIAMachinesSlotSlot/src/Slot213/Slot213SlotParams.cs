/*
 * Describes the Slot213 reel layout for the multi-engine slot: a single 5-column by 4-row grid
 * using V3 scenes and the auto-spin footer with total win. DefineSlotParams and DefineMapReels
 * each add exactly one entry, so the whole visible area is driven by one engine mapping whose size
 * matches the parameter set.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;
using IResourceNameConvention = ZALVETIA.Machines.Slot.IResourceNameConvention;

namespace ZALVETIA.Machines.Slot.Slot.Slot213
{
    class Slot213SlotParams : MultiEngineSlotParams
    {
        protected override Evtero.Size ViewReelsSize
        {
            get { return new Evtero.Size(5, 4); }
        }

        public Slot213SlotParams()
            : base(-1, -1)
        {
            FooterType = FooterType.AutoSpinFooterWithTotalWin;
            SceneVersion = ContentSystem.Scenes.SceneVersion.V3;
        }

        protected override void DefineSlotParams()
        {
            // GetSlotParams takes rows first, so (4, 5) gives 4 rows and 5 columns, matching the
            // 5-by-4 ViewReelsSize.
            Params.Add(GetSlotParams(4, 5)); //5*4
        }

        protected override void DefineMapReels()
        {
            // The rectangle starting at 0,0 spans the full 5-by-4 view, so every reel position
            // falls into this one mapping.
            ReelMappings.Add(new MultiEngineReelMapping(new Evtero.Rectangle(0, 0, 5, 4), ViewReelsSize,
                                                        new WinLinesMapping(1, 50),
                                                        new AlwaysActiveEngineDetector()));
        }

        private DefaultGraphicsSlotParams GetSlotParams(int lineCount, int reelCount)
        {
            return new DefaultGraphicsSlotParams
                   {
                       ResourceConvention = new MultiEngineResourceNameConvention(),
                       
                       SuperSymbols = new List<Symbol>(), 
                       BonusIcons = new List<IconDescr>(),
                       WildIcons = new List<IconDescr>(),
                       ScatterIcons = new List<IconDescr>
                                      {
                                          new IconDescr(1, 1), 
                                          new IconDescr(18, 1)
                                      },

                       SlotRows = lineCount,
                       SlotColumns = reelCount,

                       SceneVersion = ContentSystem.Scenes.SceneVersion.V3
                   };
        }

        /// <summary>
        /// The convention returned here is a separate object from the one stored in the parameter
        /// set built by GetSlotParams.
        /// </summary>
        public override IResourceNameConvention CreateResourceConvention()
        {
            return new SeparatedResourceNameConvention();
        }
    }
}
